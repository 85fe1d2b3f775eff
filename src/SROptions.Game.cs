/// <summary>
/// The game's debug options; each change raises PropertyChanged with the property's name.
/// </summary>
public partial class SROptions
{
    private bool _cheatMode;
    private bool _fastBot;
    private float _openedCardsGapPortrait = 150f;
    private float _openedCardsGapLandscape = 150f;
    private float _closedCardsGapPortrait = 50f;
    private float _closedCardsGapLandscape = 50f;

    /// <summary>
    /// Foundations accept any card of the right suit, in any order.
    /// </summary>
    public bool CheatMode
    {
        get { return _cheatMode; }
        set { SetOption(ref _cheatMode, value, nameof(CheatMode)); }
    }

    /// <summary>
    /// The bot moves without waiting.
    /// </summary>
    public bool FastBot
    {
        get { return _fastBot; }
        set { SetOption(ref _fastBot, value, nameof(FastBot)); }
    }

    public float OpenedCardsGapPortrait
    {
        get { return _openedCardsGapPortrait; }
        set { SetOption(ref _openedCardsGapPortrait, value, nameof(OpenedCardsGapPortrait)); }
    }

    public float OpenedCardsGapLandscape
    {
        get { return _openedCardsGapLandscape; }
        set { SetOption(ref _openedCardsGapLandscape, value, nameof(OpenedCardsGapLandscape)); }
    }

    public float ClosedCardsGapPortrait
    {
        get { return _closedCardsGapPortrait; }
        set { SetOption(ref _closedCardsGapPortrait, value, nameof(ClosedCardsGapPortrait)); }
    }

    public float ClosedCardsGapLandscape
    {
        get { return _closedCardsGapLandscape; }
        set { SetOption(ref _closedCardsGapLandscape, value, nameof(ClosedCardsGapLandscape)); }
    }

    private void SetOption<T>(ref T field, T value, string propertyName)
    {
        if (Equals(field, value))
            return;
        field = value;
        OnPropertyChanged(propertyName);
    }
}
