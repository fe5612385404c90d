namespace Sage.Zenvato.Common
{
    // Summary:
    //     Provides constants for encryption levels.
    public enum EncryptionLevel
    {
        Standard,
        Enhanced,
        AES
    }

    // Summary:
    //     Provides constants for share level.
    [System.Flags]
    public enum ShareType
    {
        Disk = 0,
        Printer = 1,
        Device = 2,
        IPC = 3,
        Special = -2147483648,
    }
}
