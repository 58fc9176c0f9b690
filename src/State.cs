/// <summary>
/// A state of the game. GameManager forwards the AR updates and marker questions to the current
/// one.
/// </summary>
public abstract class State
{
    /// <summary>
    /// These fields are filled by Initialize, and every other member relies on them.
    /// </summary>
    protected GameManager gameManager;
    protected ARManager arManager;
    protected ARConsoleManager arConsoleManager;

    /// <summary>
    /// Must run once before any other call; overrides call base.Initialize first so these fields
    /// are set before they subscribe to console events.
    /// </summary>
    public virtual void Initialize()
    {
        gameManager = GameManager.FindInstance();
        arManager = ARManager.FindInstance();
        arConsoleManager = ARConsoleManager.FindInstance();
    }

    public virtual void Activate()
    {
    }

    public virtual void Deactivate()
    {
    }

    public virtual void BeforeARUpdate()
    {
    }

    public virtual void AfterARUpdate()
    {
    }

    /// <summary>
    /// By default every marker is accepted; StateBeforeStart accepts only console buttons unless
    /// the debug switch allows all markers.
    /// </summary>
    public virtual bool AcknowledgeNewRecognition(MarkerObject markerObject)
    {
        return true;
    }

    public virtual bool AcknowledgeUpdate(MarkerObject markerObject)
    {
        return true;
    }

    public virtual void DetectionStarted(MarkerObject markerObject)
    {
    }

    public virtual void DetectionUpdated(MarkerObject markerObject)
    {
    }

    public virtual void DetectionEnded(MarkerObject markerObject)
    {
    }

    public virtual string GetDebugString()
    {
        // Returns only the state's class name; StatePlay appends its time and the field's counts.
        return GetType().Name;
    }
}
