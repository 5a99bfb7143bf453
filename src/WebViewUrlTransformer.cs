/// <summary>
/// Passes URLs through unchanged: TransformUrl returns its argument as given.
/// </summary>
public class WebViewUrlTransformer
{
    public WebViewUrlTransformer()
    {

    }

    public static string TransformUrl(string url)
    {
        return url;
    }
}
