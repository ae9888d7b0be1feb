using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ICA
{
    /// <summary>
    /// A CA plug-in that DALVEDEX loads from its Plugins folder: document signing (Init, Panel,
    /// LoadDoc, Save) and offline login signing (the LO_ members).
    /// </summary>
    public interface ICAInterface
    {
        string Id { get; }
        string Name { get; }
        string Version { get; }
        Image Icon { get; }
        string Extension { get; }
        void Init();
        Panel Panel { get; }
        bool LoadDoc(string filePath);
        int GetSealCount();
        bool Save(string nFilePath);
        Dictionary<string, string> GetSignInfo(int index);
        string GetSignList();
        bool SupportLO { get; }
        void LO_Init();
        string LO_Sign(string data);
        string LO_GetCertData();
        Dictionary<string, string> LO_GetSignInfo();
    }

    /// <summary>
    /// Implemented by a plug-in that checks its certificate against the issuer named in the link.
    /// </summary>
    public interface ICertCheckInterface
    {
        void CertCheck(string issuer);
    }
}
