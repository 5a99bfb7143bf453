/// <summary>
/// Named field that counts changes: each IsChanged = true adds one, each false removes one, and the
/// count never goes below zero. MarkAsSaved removes only one change, so after two changes the field
/// is still changed. The copy constructor copies only the name.
/// </summary>
public abstract class GEUDField
{
    protected string name;
    private int changesCount = 0;

    public abstract void Reset();

    public GEUDField (string name)
    {
        this.name = name;
    }

    public GEUDField (GEUDField field)
    {
        this.name = field.name;
    }

    public virtual string Name { get { return name; } }


    public bool IsChanged {
        get {
            return changesCount > 0;
        }
        protected set { 
            if (value == true) 
            {
                ++changesCount;
            } else 
            {
                --changesCount;
            }

            if (changesCount < 0)
                changesCount = 0;
        }
    }

    public void MarkAsSaved ()
    {
        IsChanged = false;
    }
}
