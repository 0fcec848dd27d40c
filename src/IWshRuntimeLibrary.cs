using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    // Windows Script Host's shell object (wshom.ocx), declared with only the members the program
    // calls (late-bound by name through IDispatch): COMReference cannot be resolved off Windows.

    [ComImport, Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShell
    {
        object CreateShortcut(string PathLink);
    }

    [ComImport, Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B"), CoClass(typeof(WshShellClass))]
    public interface WshShell : IWshShell
    {
    }

    [ComImport, Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"), ClassInterface(ClassInterfaceType.None)]
    public class WshShellClass
    {
    }

    [ComImport, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShortcut
    {
        string Arguments { get; set; }
        string TargetPath { get; set; }
        int WindowStyle { get; set; }
        void Save();
    }
}
