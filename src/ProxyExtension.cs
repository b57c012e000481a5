/*
 * Classifies a Proxy by whether its Name contains a fixed substring. Each check is a
 * case-sensitive, ordinal test with no other matching.
 */
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    public static class ProxyExtension
    {
        public static bool IsCanopy(this Proxy x)
        {
            return x.Name.Contains("雨棚");
        }
        public static bool IsMailbox(this Proxy x)
        {
            return x.Name.Contains("信报箱");
        }
        public static bool IsBarrierGate(this Proxy x)
        {
            return x.Name.Contains("直杆道闸");
        }
    }
}
