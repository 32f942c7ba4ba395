/// <summary>
/// Flat parse-tree node; links are indices into a shared node array, and -1 means none.
/// </summary>
public class JsonNode
{
	public int iLabelIndex; // label index in Labels
	public int iType;
	public int iStartChar; // start of value in json
	public int iEndChar; // end of value in json
	public int iLevel; // depth in the json
	public int iParent; // parent index
	public int iChildren; // number of children
	public int iFirstChild; // index to first child
	public int iPrevSibling; // index to previous sibling
	public int iNextSibling; // index to next sibling

	public JsonNode()
	{
		// Every index starts at -1 so an unfilled node reads as unlinked, with no label, type or
		// text span.
		iLabelIndex = -1;
		iType = -1;
		iStartChar = -1;
		iEndChar = -1;
		iLevel = 0;
		iParent = -1;
		iChildren = 0;
		iFirstChild = -1; 
		iPrevSibling = -1;
		iNextSibling = -1;
	}
}
