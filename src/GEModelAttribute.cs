/// <summary>
/// Attribute that carries one synonym string, fixed when the attribute is created.
/// </summary>
public class GEModelAttribute : System.Attribute
{
    public GEModelAttribute(string geModelSynonym)
    {
        this.geModelSynonym = geModelSynonym;
    }

    public string geModelSynonym { get; private set; }
}
