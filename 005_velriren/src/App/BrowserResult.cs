/*
 * Holds a browser outcome as result type, response text and error text; a non-blank Error makes
 * IsError true.
 */
using VelriRen.Data;
using VelriRen.Log;
using VelriRen.UI;

namespace VelriRen.App
{
    public class BrowserResult
    {
        public BrowserResultType ResultType { get; set; }
        public string Response { get; set; }
        public string Error { get; set; }

        public bool IsError => !string.IsNullOrWhiteSpace(Error);

        public BrowserResult() { }
    }
}
