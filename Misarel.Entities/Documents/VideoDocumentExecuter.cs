/*
 * Registers the Video executer for MKV and AVI files, with no added behaviour.
 */
using Misarel.Utils;
using Misarel.Utils.WinApi;


namespace Misarel.Entities.Documents
{
	#region DocumentExecuters
	
	[DocumentTypeAttribute(DocumentType.Video)]
	[FileExtention("MKV")]
	[FileExtention("AVI")]
	public class VideoDocumentExecuter : DocumentExecuter
	{
	}
	
	#endregion
}
