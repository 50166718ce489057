/*
 * A story line or choice text taken apart by GameState.ParseChoiceOrContent: the ^"…" margin
 * tag, the @tag that routes it (with its :params) and the text left over.
 */
public struct DecipheredChoiceOrContent
{
	public string marginTag;
	public string outputTag;
	public string[] outputTagParams;
	public string content;
}
