/*
 * Parses an HTML string with HtmlAgilityPack and checks it against a fixed shape, looking only at
 * direct children at each step from the root to html, body and the first div in body.
 */
using System;
using System.Linq;
using HtmlAgilityPack;

namespace BaseControl
{
    public class HtmlHelper
    {
        public static bool IsLoadNormal(string htmlsrc)
        {
            try
            {
                HtmlDocument document = new HtmlDocument();
                document.LoadHtml(htmlsrc);
                if (document.DocumentNode.ChildNodes.Count > 0)
                {
                    // With no top-level html element, or with a body that is missing or has no
                    // children, control falls through to return false.
                    var first = document.DocumentNode.ChildNodes.Where(x => x.Name.Equals("html")).FirstOrDefault();
                    if (first != null)
                    {

                        var bodyNode = first.ChildNodes.Where(x => x.Name.Equals("body")).FirstOrDefault();
                        if (bodyNode != null && bodyNode.ChildNodes.Count > 0)
                        {
                            var appNode = bodyNode.ChildNodes.Where(x => x.Name.Equals("div")).FirstOrDefault();
                            // A body whose first direct div has id app gives false; a body with
                            // children but no such div gives true.
                            if (appNode != null && appNode.GetAttributeValue("id", "") == "app")
                            {
                                return false;
                            }
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            { }
            // Any exception raised while loading or walking the nodes ends here and yields true.
            return true;
        }
    }
}
