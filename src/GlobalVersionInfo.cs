[assembly: System.Reflection.AssemblyVersion("2022.9.6.64")]
[assembly: System.Reflection.AssemblyFileVersion("2022.9.6.64")]
[assembly: System.Reflection.AssemblyInformationalVersion("2022.9.6.64")]
