/// <summary>
/// Stand-in for the program's hidden string table (its text is not part of this code and is not
/// recreated): av(id) returns "av" + id, and each named member returns its own name.
/// </summary>
internal static class StringTable
{
    /// <summary>
    /// Concatenation turns the id into decimal text, so av(7) returns "av7" and av(0) returns
    /// "av0"; each call builds a new string.
    /// </summary>
    public static string av(int id)
    {
        return "av" + id;
    }

    /// <summary>
    /// Each getter returns a string literal, so every read gives the same interned instance, which
    /// compares equal to that text both by value and by reference.
    /// </summary>
    public static string Close
    {
        get { return "Close"; }
    }

    /// <summary>
    /// These properties take no arguments and never return null or an empty string, so callers can
    /// use the result without checks.
    /// </summary>
    public static string FormOptionsSplashScreenInit
    {
        get { return "FormOptionsSplashScreenInit"; }
    }

    public static string FormTitle_25
    {
        get { return "FormTitle_25"; }
    }

    public static string LaunchFileName
    {
        get { return "LaunchFileName"; }
    }

    public static string ProgressDialog_19
    {
        get { return "ProgressDialog_19"; }
    }

    public static string Q00_111
    {
        get { return "Q00_111"; }
    }

    public static string Q00_15
    {
        get { return "Q00_15"; }
    }

    public static string Q00_182
    {
        get { return "Q00_182"; }
    }

    public static string Q00_4
    {
        get { return "Q00_4"; }
    }

    public static string Q00_43
    {
        get { return "Q00_43"; }
    }

    public static string Q00_55
    {
        get { return "Q00_55"; }
    }

    public static string Q00_76
    {
        get { return "Q00_76"; }
    }

    /// <summary>
    /// None of the properties caches or looks up text, so their values do not change with culture,
    /// settings or the order of calls.
    /// </summary>
    public static string RemovedPaths_30
    {
        get { return "RemovedPaths_30"; }
    }

    public static string button3_46
    {
        get { return "button3_46"; }
    }

    public static string button4_54
    {
        get { return "button4_54"; }
    }

    public static string checkBox1_41
    {
        get { return "checkBox1_41"; }
    }

    public static string configurePageButton
    {
        get { return "configurePageButton"; }
    }

    public static string contextMenuStrip1__27
    {
        get { return "contextMenuStrip1__27"; }
    }

    public static string dataGridView1_49
    {
        get { return "dataGridView1_49"; }
    }

    public static string exitToolStripMenuItem_20
    {
        get { return "exitToolStripMenuItem_20"; }
    }

    public static string label1_58
    {
        get { return "label1_58"; }
    }

    public static string label2_59
    {
        get { return "label2_59"; }
    }

    public static string label3_57
    {
        get { return "label3_57"; }
    }

    public static string panel1_44
    {
        get { return "panel1_44"; }
    }

    public static string panel2_47
    {
        get { return "panel2_47"; }
    }

    public static string printButton
    {
        get { return "printButton"; }
    }

    public static string progBarBusy2__5
    {
        get { return "progBarBusy2__5"; }
    }

    /// <summary>
    /// Like every member here, this property has only a getter, so its value cannot be assigned.
    /// </summary>
    public static string progBarBusy__5
    {
        get { return "progBarBusy__5"; }
    }
}
