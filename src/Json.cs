/*
 * Parses the text once, at construction, by recursive descent into a flat list of nodes linked by
 * parent, first-child and sibling indices, with object keys kept in a separate label list. Nodes
 * store character offsets into strJson rather than values, so a string is unescaped again on each
 * read and other values are cut out of the text. Path reads split off a trailing pseudo-function,
 * walk the keys, and convert the node's text to the wanted type. A bad index answers an empty
 * string, 0 or -1 instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// The project's JSON reader: the text is parsed once into a flat array of JsonNode records (node 0 is the root)
/// and values are read by node index or by a dotted path of keys. A path's last part may be a pseudo-function:
/// "node()" (the node's index), "first()" (its first child), "next()" (its next sibling), "name()" (its key) or
/// "type()" (its NodeType). Objects and arrays have their own types: callers take 4 for an array.
/// </summary>
public class Json
{
	/// <summary>
	/// These numbers are what GetType and "type()" answer; eNone stands for an invalid index.
	/// </summary>
	public enum NodeType { eNone = 0, eString = 1, eNumber = 2, eTable = 3, eArray = 4, eTrue = 5, eFalse = 6, eNull = 7 };

	public string strJson;
	/// <summary>
	/// Nodes are in document order: a parent always comes before its children, and a parsed root is
	/// index 0.
	/// </summary>
	List<JsonNode> nodes = new List<JsonNode>();
	/// <summary>
	/// One entry for each key in the text; a node's iLabelIndex points here, or is -1 for array
	/// elements and the root.
	/// </summary>
	List<string> Labels = new List<string>();
	/// <summary>
	/// The cursor is shared by the parser and by Get(int), which moves it to reparse a string and
	/// then restores it.
	/// </summary>
	int iPos;

	public Json(string strText)
	{
		strJson = strText ?? string.Empty;
		try
		{
			iPos = 0;
			// The root has no parent, no label and level 0; text after the first value is not
			// checked.
			ParseValue(-1, -1, 0);
		}
		catch (FormatException)
		{
			// A text that is not JSON reads as an empty document.
			nodes.Clear();
		}
	}

	// ---------------------------------------------------------------- parsing

	void SkipWhite()
	{
		while (iPos < strJson.Length && char.IsWhiteSpace(strJson[iPos]))
			iPos++;
	}

	/// <summary>
	/// Links the new node after the parent's last child by walking the sibling chain from the first
	/// child.
	/// </summary>
	int AddNode(int iParent, int iLabel, int iLevel, NodeType type)
	{
		JsonNode node = new JsonNode();
		node.iParent = iParent;
		node.iLabelIndex = iLabel;
		node.iLevel = iLevel;
		node.iType = (int)type;
		int iIndex = nodes.Count;
		nodes.Add(node);
		if (iParent >= 0)
		{
			// parent is the stored node itself, so these writes update the list.
			JsonNode parent = nodes[iParent];
			if (parent.iFirstChild < 0)
				parent.iFirstChild = iIndex;
			else
			{
				int iLast = parent.iFirstChild;
				while (nodes[iLast].iNextSibling >= 0)
					iLast = nodes[iLast].iNextSibling;
				nodes[iLast].iNextSibling = iIndex;
				node.iPrevSibling = iLast;
			}
			parent.iChildren++;
		}
		return iIndex;
	}

	void ParseValue(int iParent, int iLabel, int iLevel)
	{
		SkipWhite();
		if (iPos >= strJson.Length)
			throw new FormatException("value expected");
		char c = strJson[iPos];
		if (c == '{' || c == '[')
		{
			int iNode = AddNode(iParent, iLabel, iLevel, c == '{' ? NodeType.eTable : NodeType.eArray);
			// For containers the range runs from the opening bracket to one past the closing one,
			// so Get answers the container's whole JSON text.
			nodes[iNode].iStartChar = iPos;
			char cClose = c == '{' ? '}' : ']';
			iPos++;
			SkipWhite();
			if (iPos < strJson.Length && strJson[iPos] == cClose)
				iPos++;
			else
			{
				while (true)
				{
					int iChildLabel = -1;
					if (c == '{')
					{
						SkipWhite();
						string strKey = ParseString();
						// Each key gets its own label slot even when repeated, so duplicate keys
						// become separate children and FindChild matches the first.
						iChildLabel = Labels.Count;
						Labels.Add(strKey);
						SkipWhite();
						Expect(':');
					}
					ParseValue(iNode, iChildLabel, iLevel + 1);
					SkipWhite();
					// A comma straight before the closing bracket makes the loop expect another
					// value, which throws; e.g. [1,] fails.
					if (iPos < strJson.Length && strJson[iPos] == ',')
					{
						iPos++;
						continue;
					}
					Expect(cClose);
					break;
				}
			}
			nodes[iNode].iEndChar = iPos;
		}
		else if (c == '"')
		{
			int iNode = AddNode(iParent, iLabel, iLevel, NodeType.eString);
			// The start points at the opening quote so that Get can run ParseString from there
			// again.
			nodes[iNode].iStartChar = iPos;
			ParseString();
			nodes[iNode].iEndChar = iPos;
		}
		else
		{
			int iStart = iPos;
			// A bare value runs to the next comma, closing bracket or whitespace; e.g. in
			// [12,true] the words are "12" and "true".
			while (iPos < strJson.Length && ",}] \t\r\n".IndexOf(strJson[iPos]) < 0)
				iPos++;
			string strWord = strJson.Substring(iStart, iPos - iStart);
			NodeType type;
			double d;
			if (strWord == "true") type = NodeType.eTrue;
			else if (strWord == "false") type = NodeType.eFalse;
			else if (strWord == "null") type = NodeType.eNull;
			else if (double.TryParse(strWord, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) type = NodeType.eNumber;
			else throw new FormatException("bad value " + strWord);
			int iNode = AddNode(iParent, iLabel, iLevel, type);
			nodes[iNode].iStartChar = iStart;
			nodes[iNode].iEndChar = iPos;
		}
	}

	void Expect(char c)
	{
		SkipWhite();
		if (iPos >= strJson.Length || strJson[iPos] != c)
			throw new FormatException("'" + c + "' expected");
		iPos++;
	}

	string ParseString()
	{
		// Enters on the opening quote, or whitespace before it, and leaves just past the closing
		// quote.
		Expect('"');
		StringBuilder sb = new StringBuilder();
		while (iPos < strJson.Length && strJson[iPos] != '"')
		{
			char c = strJson[iPos++];
			if (c == '\\' && iPos < strJson.Length)
			{
				char e = strJson[iPos++];
				switch (e)
				{
					case 'n': sb.Append('\n'); break;
					case 't': sb.Append('\t'); break;
					case 'r': sb.Append('\r'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						sb.Append((char)Convert.ToInt32(strJson.Substring(iPos, 4), 16));
						iPos += 4;
						break;
					// Any other escaped character stands for itself, which covers \" and \\.
					default: sb.Append(e); break;
				}
			}
			else
				sb.Append(c);
		}
		Expect('"');
		return sb.ToString();
	}

	// ---------------------------------------------------------------- nodes

	public bool NodeIsValid(int iNode)
	{
		return iNode >= 0 && iNode < nodes.Count;
	}

	public new int GetType(int iNode)
	{
		return NodeIsValid(iNode) ? nodes[iNode].iType : (int)NodeType.eNone;
	}

	public int GetFirstChild(int iNode)
	{
		return NodeIsValid(iNode) ? nodes[iNode].iFirstChild : -1;
	}

	public int GetNextSibling(int iNode)
	{
		return NodeIsValid(iNode) ? nodes[iNode].iNextSibling : -1;
	}

	public int GetChildCount(int iNode)
	{
		return NodeIsValid(iNode) ? nodes[iNode].iChildren : 0;
	}

	public string GetName(int iNode)
	{
		return NodeIsValid(iNode) && nodes[iNode].iLabelIndex >= 0 ? Labels[nodes[iNode].iLabelIndex] : string.Empty;
	}

	/// <summary>The node's value as text: a string unescaped, a number, true, false or null as written, a table as its JSON.</summary>
	public string Get(int iNode)
	{
		if (!NodeIsValid(iNode))
			return string.Empty;
		JsonNode node = nodes[iNode];
		if (node.iType == (int)NodeType.eString)
		{
			int iSave = iPos;
			iPos = node.iStartChar;
			string str = ParseString();
			iPos = iSave;
			return str;
		}
		// Numbers, true, false and null come back as written; e.g. 2.50 answers "2.50", not "2.5".
		return strJson.Substring(node.iStartChar, node.iEndChar - node.iStartChar);
	}

	/// <summary>Follows a dotted path of keys (or array indices) from a node.</summary>
	public bool FindChild(int iNode, string strPath, ref int iChild)
	{
		int iCurrent = iNode;
		// e.g. "items.1.name" goes to key "items", then its second element, then key "name".
		foreach (string strKey in strPath.Split('.'))
		{
			if (!NodeIsValid(iCurrent) || (nodes[iCurrent].iType != (int)NodeType.eTable && nodes[iCurrent].iType != (int)NodeType.eArray))
				return false;
			int iFound = -1;
			int iIndex;
			// A numeric part selects by position only among unlabelled children (array elements);
			// in an object, a key "1" still matches by name.
			bool bIndex = int.TryParse(strKey, out iIndex);
			int iCount = 0;
			for (int i = nodes[iCurrent].iFirstChild; i >= 0; i = nodes[i].iNextSibling, iCount++)
			{
				if ((nodes[i].iLabelIndex >= 0 && Labels[nodes[i].iLabelIndex] == strKey) || (nodes[i].iLabelIndex < 0 && bIndex && iCount == iIndex))
				{
					iFound = i;
					break;
				}
			}
			if (iFound < 0)
				return false;
			iCurrent = iFound;
		}
		// iChild is left untouched when the path fails.
		iChild = iCurrent;
		return true;
	}

	// Splits "a.b.fn()" into the node at "a.b" and the pseudo-function "fn()" (or null).
	bool Resolve(int iNode, string strPath, out int iTarget, out string strFunction)
	{
		iTarget = iNode;
		strFunction = null;
		string strKeys = strPath;
		if (strPath.EndsWith("()"))
		{
			int iDot = strPath.LastIndexOf('.');
			strFunction = strPath.Substring(iDot + 1);
			// e.g. "a.b.type()" gives keys "a.b" and function "type()"; a bare "name()" applies to
			// iNode itself.
			strKeys = iDot < 0 ? string.Empty : strPath.Substring(0, iDot);
		}
		return strKeys.Length == 0 ? NodeIsValid(iNode) : FindChild(iNode, strKeys, ref iTarget);
	}

	string Text(int iNode, string strFunction)
	{
		switch (strFunction)
		{
			case null: return Get(iNode);
			case "name()": return GetName(iNode);
			case "type()": return GetType(iNode).ToString();
			case "node()": return iNode.ToString();
			case "first()": return GetFirstChild(iNode).ToString();
			case "next()": return GetNextSibling(iNode).ToString();
			// An unknown function yields null, which every caller treats as no value.
			default: return null;
		}
	}

	// ---------------------------------------------------------------- values

	public string Get(string strPath, string strDefault)
	{
		return Get(0, strPath, strDefault);
	}

	/// <summary>The value at the path as text; the default where there is none, null where the value is null.</summary>
	public string Get(int iNode, string strPath, string strDefault)
	{
		string strValue = strDefault;
		int iTarget;
		string strFunction;
		// For {"a":null}, Get("a", "x") answers null while Get("b", "x") answers "x".
		if (!Get(iNode, strPath, ref strValue, strDefault) && Resolve(iNode, strPath, out iTarget, out strFunction) && strFunction == null)
			return GetType(iTarget) == (int)NodeType.eNull ? null : strValue;
		return strValue;
	}

	public bool Get(int iNode, string strPath, ref string strValue, string strDefault)
	{
		int iTarget;
		string strFunction;
		string strText = Resolve(iNode, strPath, out iTarget, out strFunction) ? Text(iTarget, strFunction) : null;
		// JSON null counts as no value for plain reads, but a pseudo-function on a null node still
		// answers.
		if (strText == null || (strFunction == null && GetType(iTarget) == (int)NodeType.eNull))
		{
			strValue = strDefault;
			return false;
		}
		strValue = strText;
		return true;
	}

	public bool Get(int iNode, ref string strValue, string strDefault)
	{
		if (!NodeIsValid(iNode) || GetType(iNode) == (int)NodeType.eNull)
		{
			strValue = strDefault;
			return false;
		}
		strValue = Get(iNode);
		return true;
	}

	public bool Get(string strPath, ref int iValue)
	{
		return Get(0, strPath, ref iValue);
	}

	public bool Get(int iNode, string strPath, ref int iValue)
	{
		int iTarget;
		string strFunction;
		if (!Resolve(iNode, strPath, out iTarget, out strFunction))
			return false;
		string strText = Text(iTarget, strFunction);
		int iResult;
		double d;
		if (strText != null && int.TryParse(strText, NumberStyles.Integer, CultureInfo.InvariantCulture, out iResult))
		{
			// "first()" and "next()" answer -1 when there is no such node.
			if (iResult < 0 && (strFunction == "first()" || strFunction == "next()"))
				return false;
			iValue = iResult;
			return true;
		}
		if (strText != null && double.TryParse(strText, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
		{
			// A fractional number is truncated toward zero, e.g. 2.9 gives 2; a quoted "12" also
			// reads as 12.
			iValue = (int)d;
			return true;
		}
		return false;
	}

	public bool Get(string strPath, ref float fValue)
	{
		return Get(0, strPath, ref fValue);
	}

	public bool Get(int iNode, string strPath, ref float fValue)
	{
		int iTarget;
		string strFunction;
		// Float reads refuse pseudo-functions, so "a.type()" yields false.
		return Resolve(iNode, strPath, out iTarget, out strFunction) && strFunction == null && Get(iTarget, ref fValue);
	}

	public bool Get(int iNode, ref float fValue)
	{
		float f;
		// The node's text is parsed, so a string "1.5" reads as 1.5; on failure fValue keeps its
		// old value.
		if (NodeIsValid(iNode) && float.TryParse(Get(iNode), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
		{
			fValue = f;
			return true;
		}
		return false;
	}
}
