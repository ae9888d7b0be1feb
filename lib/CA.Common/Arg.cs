using Newtonsoft.Json;

namespace CA.Common
{
    /// <summary>
    /// The data part of a link: URL-safe Base64 of a JSON object. Data is the address of the
    /// document to sign, or for an offline login the text to sign; Url is where the result is
    /// posted; Params goes back with it as p.
    /// </summary>
    public class Arg
    {
        public string Id { get; set; }
        public string Data { get; set; }
        public string Params { get; set; }
        public string Url { get; set; }

        public void GetArg(string arg)
        {
            JsonConvert.PopulateObject(Common.FromUrlSafeBase64String(arg), this);
        }
    }

    /// <summary>
    /// The offline login's argument: the same fields as Arg.
    /// </summary>
    public class LOArg : Arg
    {
    }
}
