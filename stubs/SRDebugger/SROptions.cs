// Stand-in for SRDebugger's SROptions base part: the shared options instance and its change event.
// The game's own part of this partial class declares the option properties.
public delegate void SROptionsPropertyChanged(object sender, string propertyName);

public partial class SROptions
{
    private static readonly SROptions current = new SROptions();

    public static SROptions Current
    {
        get { return current; }
    }

    public event SROptionsPropertyChanged PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null) PropertyChanged(this, propertyName);
    }
}
