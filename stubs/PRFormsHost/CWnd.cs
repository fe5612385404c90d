/*
 * Stands in for the MFC window class (CWnd) of the accounting program.
 */
public class CWnd
{
    public System.IntPtr m_hWnd;

    // as in MFC: a null window gives a null handle
    public static System.IntPtr GetSafeHwnd(CWnd pWnd)
    {
        return pWnd == null ? System.IntPtr.Zero : pWnd.m_hWnd;
    }
}
