/*
 * Merges the bodies of several HTML files into one page. Each body's inner HTML is wrapped in a
 * div, and the divs are joined in input order and substituted for the ***HTML*** marker in a
 * resource template. Input and output paths get the .html extension, and relative ones resolve
 * against root.
 */
using System.Text;
using HtmlAgilityPack;

namespace Cyredor.Compute.DesktopUtils;

public static class HTML
{
    public static void Combine(string outputPath, List<string> inputPaths, string root)
    {
        JoinBodies(inputPaths, outputPath, root);
    }

    private static void JoinBodies(List<string> inputPaths, string outputPath, string root)
    {
        string joinedHtml = "";

        // Get the body of each document
        for (int i = 0; i < inputPaths.Count; i++)
        {
            HtmlDocument doc = new HtmlDocument();
            string inpath = Helpers.ValidPath(inputPaths[i], "html", root);
            doc.Load(inpath, Encoding.UTF8);
            var bodies = doc.DocumentNode.SelectNodes("//body");
            foreach (var leaf in bodies!)
            {
                joinedHtml += "<div>" + leaf.InnerHtml + "</div>";
            }
        }

        // Insert our joined bodies into the Cyredor template
        string outputFile = Properties.Resources.DrameZoTemplate.Replace("***HTML***", joinedHtml);
        outputPath = Helpers.ValidPath(outputPath, "html", root);
        Helpers.SafeWriteAllText(outputPath, outputFile);
    }
}
