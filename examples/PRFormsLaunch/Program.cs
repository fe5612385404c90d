/*
 * Does the accounting program's part: fills SigRdyFormData from Name=Value arguments (its field
 * names) and calls the payroll tax-form selector's entry point.
 */
using System;
using System.Reflection;
using PRFormsUI;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        // the host is the US accounting program: its dates are M/d/yyyy
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        object data = new SigRdyFormData();
        foreach (string arg in args)
        {
            int i = arg.IndexOf('=');
            FieldInfo field = typeof(SigRdyFormData).GetField(arg.Substring(0, i));
            field.SetValue(data, Convert.ChangeType(arg.Substring(i + 1), field.FieldType));
        }
        MethodInfo entry = typeof(SigRdyFormData).Assembly.GetType("PRFormsUI.libInterfaceDllCS").GetMethod("DllCallForCSharpLaunchAatrix", BindingFlags.Static | BindingFlags.NonPublic);
        int shouldRetry = (int)entry.Invoke(null, new[] { data });
        Console.WriteLine("shouldRetry=" + shouldRetry);
        return shouldRetry;
    }
}
