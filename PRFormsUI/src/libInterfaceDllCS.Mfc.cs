namespace PRFormsUI
{
    static partial class libInterfaceDllCS
    {
        // the MFC application's main window; none when the host is not an MFC program
        private static CWnd AfxGetMainWnd()
        {
            return null;
        }
    }
}
