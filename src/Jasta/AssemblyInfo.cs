using System.Reflection;
using System.Runtime.InteropServices;

// Product and company name the per-user data folder (Application.LocalUserAppDataPath), whose
// other version folders FrmMain.OnClosing deletes; both must be set.
[assembly: AssemblyTitle("Jasta")]
[assembly: AssemblyCompany("Jasta Team")]
[assembly: AssemblyProduct("Jasta")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
