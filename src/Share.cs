/*
 * Passes the text to ShareService to share a screenshot with it.
 */
using Services;

public class Share
{
    public void ShareScreenshotWithText(string text)
    {
        ShareService.ShareScreenshot(text);
    }
}
