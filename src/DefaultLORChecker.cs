/*
 * Supplies one shared ILORChecker whose Match answers false for every element and standard-storey
 * relation, and whose Check passes the element, relation and options unchanged to
 * RuleUtils.CheckLOR and returns its result.
 */
namespace FENBEVO.IDBAlgorithm
{
    using FENBEVO.DesignRule;

    /// <summary>
    /// 默认的标准楼层关系检验器
    /// </summary>
    public class DefaultLORChecker : ILORChecker
    {
        private static DefaultLORChecker _checker;

        #region Public Methods

        /// <summary>
        /// 获取实例
        /// </summary>
        ///
        /// <returns>实例</returns>
        public static DefaultLORChecker GetInstance()
        {
            // The instance is created on the first call and the same one is returned on every
            // later call; the private constructor makes this the only way to obtain one.
            _checker = _checker ?? new DefaultLORChecker();
            return _checker;
        }

        #endregion Public Methods

        #region Private Constructors

        private DefaultLORChecker()
        {
        }

        #endregion Private Constructors

        /// <summary>
        /// 匹配
        /// </summary>
        ///
        /// <param name="element">元素</param>
        /// <param name="lor">标准楼层关系</param>
        /// <returns>匹配结果</returns>
        public bool Match(object element, LOR lor)
        {
            return false;
        }

        /// <summary>
        /// 检验规则
        /// </summary>
        ///
        /// <param name="element">元素</param>
        /// <param name="lor">标准楼层关系</param>
        /// <param name="options">检验选项</param>
        /// <returns>检验结果</returns>
        public CheckResult Check(object element, LOR lor, CheckOptions options)
        {
            return RuleUtils.CheckLOR(element, lor, options);
        }
    }
}
