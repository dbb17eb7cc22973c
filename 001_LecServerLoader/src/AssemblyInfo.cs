using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

[assembly: AssemblyTitle("EC1000FirmwareLoader")]
[assembly: AssemblyDescription("Load 'lec.out' onto the EC1000 Controller")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Garrador Vision Correction")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("Copyright © www.vendor.example 2016")]
[assembly: AssemblyTrademark("GarradorT")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]
[assembly: InternalsVisibleTo("Tests")]
[assembly: SecurityPermission(SecurityAction.RequestMinimum, UnmanagedCode = true)]

[assembly: Guid("e64d626a-54f7-4b0e-8cd8-b6aa1c2024dc")]

[assembly: AssemblyVersion("1.5.1.0")]
[assembly: AssemblyFileVersion("1.5.1.0")]
