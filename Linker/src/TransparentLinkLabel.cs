using System.Windows.Forms;

// When a LinkLabel control is on a
// transparent background,
// it displays flickeringly.
// This class solves the problem
sealed class TransparentLinkLabel : System.Windows.Forms.LinkLabel
{
    /// <summary>
    /// 0 makes the control transparent and skips background painting; 1 paints the background
    /// normally.
    /// </summary>
    int backgroundMode = 0;

    public int GetBackgroundMode()
    {
        return backgroundMode;
    }

    public void SetBackgroundMode(int value)
    {
        backgroundMode = value;
        if (IsHandleCreated)
            RecreateHandle();
    }

    //Override the Createparams property. This code is called before the control is drawn and allows
    //us to change the control paramaters one last time before the control is drawn
    protected override CreateParams CreateParams
    {
        get
        {
            CreateParams cParams = base.CreateParams;
            if (backgroundMode == 0)
                cParams.ExStyle |= 0x20;//Set the WS_EX_TRANSPARENT windows style     
            return cParams;
        }
    }

    //OnPaintBackground
    protected override void OnPaintBackground(PaintEventArgs e)
    {
        if(backgroundMode == 1)    
            base.OnPaintBackground(e);
    }
}
