/*
 * Builds and reads signaling messages. SDP and ICE payloads go to and from JSON through
 * Newtonsoft, and a parse returns null on bad input. The builder methods append to one
 * StringBuilder and return this for chaining: the first piece written to an empty buffer uses real
 * angle brackets, and every later piece is entity-escaped, until Build returns the text. Reading
 * starts with SetTarget. GetParsedNodes, FindNodesByName and the methods built on them each call
 * IsValidXML, which decodes the target and parses it into xmlDoc again, while ExtractRenderConfig
 * and ParseIsarChannelDescription turn nodes into typed values.
 */
using System;
using System.Text;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Calrinia.Stream.Native;

namespace Calrinia.Stream.WebLib
{
	internal class SignalingSerializer
	{
		/// <summary>
		/// The output buffer shared by every builder method; whether it is empty decides between
		/// literal and escaped brackets.
		/// </summary>
		private StringBuilder xml;
		private int indentLevel;

		/// <summary>
		/// Holds the result of the latest IsValidXML call. Every call replaces it, even one that
		/// fails, so node lists taken earlier belong to an older document.
		/// </summary>
		private XmlDocument? xmlDoc;
		/// <summary>
		/// The text set by SetTarget; parsing never changes it, so each lookup reparses the same
		/// input.
		/// </summary>
		string stringToDecode;

		public SignalingSerializer()
		{
			xml = new StringBuilder();
			indentLevel = 0;
			stringToDecode = string.Empty;
		}

		public string CreateSdpJson(string type, string sdp)
		{
			var sdpObject = new SdpObject
			{

				Type = type,
				Sdp = sdp
			};
			// Serialized with Newtonsoft defaults, so the JSON key names follow SdpObject's
			// property names or attributes.
			return JsonConvert.SerializeObject(sdpObject);
		}

		public string CreateIceCandidateJson(string candidate, string sdpMid, int sdpMLineIndex)
		{
			var iceCandidateObject = new IceCandidateObject
			{
				Candidate = candidate,
				SdpMid = sdpMid,
				SdpMLineIndex = sdpMLineIndex
			};
			return JsonConvert.SerializeObject(iceCandidateObject);
		}

		public SdpObject ParseSdpJson(string json)
		{
			// Malformed JSON is logged and gives null, so callers must check the result before
			// using it.
			try
			{
				return JsonConvert.DeserializeObject<SdpObject>(json);
			}
			catch (Exception ex)
			{
				Debug.LogError("Error parsing SDP JSON: " + ex.Message);
				return null;
			}
		}

		public IceCandidateObject ParseIceCandidateJson(string json)
		{
			try
			{
				return JsonConvert.DeserializeObject<IceCandidateObject>(json);
			}
			catch (Exception ex)
			{
				Debug.LogError("Error parsing ICE Candidate JSON: " + ex.Message);
				return null;
			}
		}

		// Clear the buffer
		public void Clear()
		{
			// Resets only the builder; the parse target and the parsed document are kept.
			xml.Clear();
			indentLevel = 0;
		}

		// Add an element to message
		public SignalingSerializer AddElement(string tag, string content)
		{
			// Only the first piece written to an empty buffer gets real brackets; later pieces use
			// &lt; and &gt;, so nested parts travel as text until DecodeHTMLEntities restores
			// them. For example, OpenElement("A"), AddElement("B","1") and CloseElement("A") on an
			// empty buffer give <A>, then a tab and &lt;B&gt;1&lt;/B&gt;, then </A>.
			if (xml.Length == 0)
			{
				xml.AppendLine($"{GetIndent()}<{tag}>{content}</{tag}>");
			}
			// delegate string
			else
			{
				xml.AppendLine($"{GetIndent()}&lt;{tag}&gt;{content}&lt;/{tag}&gt;");
			}
			return this;
		}

		// Add an element with attributes
		public SignalingSerializer AddElementWithAttributes(string tag, Dictionary<string, string> attributes, string content = "")
		{
			// make one long string of all attributes
			string attrString = string.Join(" ", attributes.Select(attr => $"{attr.Key}=&quot;{attr.Value}&quot;"));

			// Attribute values are always quoted with &quot;, even inside a literal outer tag, and
			// the quotes become real only after decoding. Empty content writes a self-closing tag,
			// and unlike OpenElement, a null dictionary throws from Select.
			if (!string.IsNullOrEmpty(content))
			{
				if (xml.Length == 0)
				{
					xml.AppendLine($"{GetIndent()}<{tag} {attrString}>{content}</{tag}>");
				}
				// delegate string
				else
				{
					xml.AppendLine($"{GetIndent()}&lt;{tag} {attrString}&gt;{content}&lt;/{tag}&gt;");
				}
			}
			else if (xml.Length == 0)
			{
				xml.AppendLine($"{GetIndent()}<{tag} {attrString}/>");
			}
			// delegate string
			else
			{
				xml.AppendLine($"{GetIndent()}&lt;{tag} {attrString}/&gt;");
			}
			return this;
		}

		public SignalingSerializer AddNewLine()
        {
			// On an empty buffer this makes the length nonzero, so every element written after it
			// is escaped.
			xml.AppendLine();
			return this;
        }

		// Open a new element
		public SignalingSerializer OpenElement(string tag, Dictionary<string, string> attributes = null)
		{
			// A null dictionary and an empty one both give an empty attribute string, so both
			// write a bare tag.
			string attrString = attributes != null
				? string.Join(" ", attributes.Select(attr => $"{attr.Key}=&quot;{attr.Value}&quot;"))
				: "";
			if (!string.IsNullOrEmpty(attrString))
			{
                if (xml.Length == 0)
				{
					xml.AppendLine($"{GetIndent()}<{tag} {attrString}>");
				}
				// delegate string
				else
				{
					xml.AppendLine($"{GetIndent()}&lt;{tag} {attrString}&gt;");
				}
			}
			else if (xml.Length == 0)
			{
				xml.AppendLine($"{GetIndent()}<{tag}>");
			}
			// delegate string
			else
			{
				xml.AppendLine($"{GetIndent()}&lt;{tag}&gt;");
			}
			// The level rises in every branch, so each OpenElement needs exactly one CloseElement
			// to bring the level back to 0.
			indentLevel++;
			return this;
		}

		/// <summary>
		/// Raw text gets the current indent but no escaping and no trailing newline, so the next
		/// piece continues on the same line.
		/// </summary>
		public SignalingSerializer AddRaw(string raw)
        {
			// append new raw info to message
			xml.Append($"{GetIndent()}{raw}");
			return this;
		}

			// Close an element
			public SignalingSerializer CloseElement(string tag)
		{
			// Level 0 means this close matches the outermost open, which was written with literal
			// brackets; any other level writes the escaped form. Closing more often than opening
			// drives the level below 0 and GetIndent then throws.
			indentLevel--;
			if (indentLevel == 0)
			{
                xml.AppendLine($"{GetIndent()}</{tag}>"); 
			}
			// delegate string
			else
			{
                xml.AppendLine($"{GetIndent()}&lt;/{tag}&gt;");
			}
            return this;
		}

		// Helper function to get the indentation for current level
		private string GetIndent()
		{
			return new string('\t', indentLevel);
		}

		// Build the final message string
		public string Build()
		{
            // Strips trailing newline and tab characters and keeps the leading indentation and
            // inner lines.
            return StripTrailingNewlinesAndTabs(xml.ToString());
		}

        private string StripTrailingNewlinesAndTabs(string str)
        {
            return str.TrimEnd('\n', '\t');
        }

		// Function to parse a message.
		public void SetTarget(string target)
		{
			stringToDecode = target;
		}

        public string DecodeHTMLEntities(string str)
        {
			// Turns entities such as &lt;, &gt;, &quot; and &amp; back into characters in one
			// pass, undoing the builder's escaping.
			return System.Net.WebUtility.HtmlDecode(str);
        }

        public bool IsValidXML()
        {
			try
			{
				// Decodes entities into a copy, so every call parses the target as it was set. For
				// example "&amp;lt;" becomes "&lt;" on each call.
				var decoded = DecodeHTMLEntities(stringToDecode);
				xmlDoc = new XmlDocument();
				// With a null resolver, LoadXml does not fetch external DTDs or entities.
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(decoded);
                return true;
			}
			catch (Exception ex)
            {
				// Any parse failure is logged and reported as false, including an empty target,
				// which is the initial state.
				UnityEngine.Debug.Log("Invalid XML string. " + ex.Message);
				return false;
            }
        }

		public XmlNodeList GetParsedNodes()
        {
            if (IsValidXML())
            {
				// These are the document's ChildNodes, not the root element's, so an XML
				// declaration or a comment before the root counts as a node.
				return xmlDoc.ChildNodes;
            } else
            {
				UnityEngine.Debug.Log("Invalid XML string.");
				return null;
			}
        }

        public XmlNodeList FindNodesByName(string nodeName)
        {
			if (IsValidXML())
			{
				// Searches the whole document by tag name; an absent tag gives an empty list, not
				// null.
				return xmlDoc.GetElementsByTagName(nodeName);
			}
			else
			{
				UnityEngine.Debug.Log("Invalid XML string.");
				return null;
			}
        }

		public string GetAttributesByName(XmlNode node, string attributeName)
        {
			if (node != null && node.NodeType == XmlNodeType.Element)
			{
				var element = node as XmlElement;
				// GetAttribute returns an empty string, not null, when the attribute is absent.
				return element?.GetAttribute(attributeName);
			}
			else
			{
				UnityEngine.Debug.Log("Provided node is not valid or not an element node.");
				return null;
			}
		}

        public string GetInnerValue(XmlNode node)
        {
			if (node != null)
			{
				return node.InnerText.Trim();
			}
			else
			{
				UnityEngine.Debug.Log("Provided node is not valid.");
				return null;
			}
		}

		public XmlNode GetFirstNode()
        {
			XmlNodeList nodes = GetParsedNodes();
			if (nodes != null && nodes.Count > 0)
			{
                return nodes[0];
            } else
            {
				return null;
			}
        }

		public XmlNode GetLastNode()
        {
			XmlNodeList nodes = GetParsedNodes();
			if (nodes != null && nodes.Count > 0)
			{
				return nodes[nodes.Count-1];
			}
			else
			{
				return null;
			}
		}

		public string GetFirstAttribute(XmlNode node)
        {
			if (node != null && node.NodeType == XmlNodeType.Element)
			{
				var element = node as XmlElement;
				var attributes = element.Attributes;
				if (attributes.Count > 0)
				{
					// Returns the attribute's name, not its value.
					return attributes[0].Name;
				} else
				{
					return null;
				}
			}
			else
			{
				UnityEngine.Debug.Log("Provided node is not valid or not an element node.");
				return null;
			}
		}

		public string GetLastAttribute(XmlNode node)
		{
			if (node != null && node.NodeType == XmlNodeType.Element)
			{
				var element = node as XmlElement;
				var attributes = element.Attributes;
				if (attributes.Count > 0)
				{
					return attributes[attributes.Count-1].Name;
				}
				else
				{
					return null;
				}
			}
			else
			{
				UnityEngine.Debug.Log("Provided node is not valid or not an element node.");
				return null;
			}
		}

		public void CleanDoc()
		{
			xmlDoc = null;
		}

        internal RenderConfig ExtractRenderConfig()
        {
            RenderConfig config = new RenderConfig();

			// Each FindNodesByName call reparses and decodes the target again. An invalid target or
			// an empty list gives null, so a missing RenderConfig leaves the config at defaults, but
			// a missing child tag, an empty element or non-numeric text throws here.
			if (FindNodesByName("RenderConfig")?[0] != null) {
				// Each tag's first match anywhere in the document is used, not necessarily the one
				// inside RenderConfig.
				config.width = UInt32.Parse(FindNodesByName("Width")[0].FirstChild.Value);
                config.height = UInt32.Parse(FindNodesByName("Height")[0].FirstChild.Value);
                config.numViews = UInt32.Parse(FindNodesByName("NumViews")[0].FirstChild.Value);
                config.framerate = UInt32.Parse(FindNodesByName("Framerate")[0].FirstChild.Value);
                config.encoderBitrateKbps = UInt32.Parse(FindNodesByName("BitrateKbps")[0].FirstChild.Value);
                config.depthEnabled = UInt32.Parse(FindNodesByName("DepthAlphaEnabled")[0].FirstChild.Value);
                config.posePredictionEnabled = UInt32.Parse(FindNodesByName("PosePredictionEnabled")[0].FirstChild.Value);
			}

			return config;
        }

		public static void PrintAllNodes(XmlNode node, int depth = 0)
        {
            // A depth-first walk that indents two spaces per level; values that are empty or only
            // whitespace are not printed.
            string indent = new string(' ', depth * 2);

            Console.WriteLine($"{indent}Node: {node.Name}");

            if (!string.IsNullOrWhiteSpace(node.Value))
                Console.WriteLine($"{indent}  Value: {node.Value}");

            if (node.Attributes != null)
            {
                foreach (XmlAttribute attr in node.Attributes)
                    Console.WriteLine($"{indent}  Attribute: {attr.Name} = {attr.Value}");
            }

            foreach (XmlNode child in node.ChildNodes)
                PrintAllNodes(child, depth + 1);
        }

		public static IsarChannelDescription ParseIsarChannelDescription(XmlNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node), "XmlNode cannot be null");
			}

			string name = string.Empty;
			IsarVersion version = new IsarVersion();
			ChannelPriority priority = ChannelPriority.Low;
			uint reliable = 0;
			uint requiresLargeMessages = 0;

			// Children are matched by exact, case-sensitive name. A repeated child overwrites the
			// earlier value, and a missing one keeps its default: empty name, default version,
			// Low, 0 and 0.
			foreach (XmlNode child in node.ChildNodes)
			{
				switch (child.Name)
				{
					case "Name":
						// Each case reads FirstChild, so an empty child element such as <Name/>
						// has no FirstChild and the read throws NullReferenceException.
						name = child.FirstChild.InnerText;
						break;
					case "Version":
						if (uint.TryParse(child.FirstChild.InnerText, out uint verValue))
						{
							version = new IsarVersion(verValue);
						}
						else
						{
							throw new FormatException($"Invalid version value: {child.FirstChild.InnerText}");
						}
						break;
					case "Priority":
						// Enum.TryParse accepts a member name, case-sensitively, or any integer
						// string, so "7" succeeds even if no member has that value.
						if (Enum.TryParse<ChannelPriority>(child.FirstChild.InnerText, out var priorityValue))
						{
							priority = priorityValue;
						}
						else
						{
							throw new FormatException($"Invalid priority value: {child.FirstChild.InnerText}");
						}
						break;
					case "Reliable":
						// Any uint is kept, e.g. 2, although FromIsar later treats only 1 as true.
						if (uint.TryParse(child.FirstChild.InnerText, out uint boolValue))
						{
							reliable = boolValue;
						}
						else
						{
							throw new FormatException($"Invalid reliable value: {child.FirstChild.InnerText}");
						}
						break;
					case "RequiresLargeMessages":
						if (uint.TryParse(child.FirstChild.InnerText, out uint largeMessages))
						{
							requiresLargeMessages = largeMessages;
						}
						else
						{
							throw new FormatException($"Invalid requiresLargeMessages value: {child.FirstChild.InnerText}");
						}
						break;
					default:
						// An unknown child only logs a warning and is otherwise ignored.
						Debug.LogWarning("[SignalingSerilazer]: Couldn't parse " + child.Name + " and value is " +child.FirstChild.InnerText);
						break;
				}
			}

			return new IsarChannelDescription(name, version, priority, reliable, requiresLargeMessages);
		}
	}
}
