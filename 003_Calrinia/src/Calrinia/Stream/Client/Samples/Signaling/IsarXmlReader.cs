using System.Xml;
using UnityEngine;

namespace Calrinia.Stream.Client.Samples.Signaling
{
    internal static class IsarXmlReader
    {
        // ReadSdp inside media description of SDP
        // <sdp>${sdp}</sdp>
        // Reader should be in following state:
        //   - Before <sdp>
        public static void ReadSdp(XmlReader reader, out string sdp)
        {
            // Skips to the content first, then reads the text and moves past the end tag; child
            // elements inside make it throw.
            sdp = reader.ReadElementContentAsString();
        }

        // ReadIceCandidate inside media description of SDP
        // <ice-candidate sdp-mid=""mid"" mline-index=""mLineIndex"">${candidate}</ice-candidate>
        // Reader should be in following state:
        //   - On <ice-candidate>
        // This method stops on following state:
        //   - On EndElement </ice-candidate>
        public static void ReadIceCandidate(XmlReader reader, out string mid, out int mLineIndex, out string candidate)
        {
            // Returns null when the sdp-mid attribute is absent.
            mid = reader.GetAttribute("sdp-mid");

            string strMLineIndex = reader.GetAttribute("mline-index");
            // int.Parse throws when mline-index is missing or not a whole number; no default is
            // used.
            mLineIndex = int.Parse(strMLineIndex);

            candidate = reader.ReadElementContentAsString();
        }
    }
}
