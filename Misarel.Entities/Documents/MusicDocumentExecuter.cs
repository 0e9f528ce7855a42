/*
 * Registers the Music executer for MP3 files, keeping the base launch behaviour.
 */
using System.Runtime.CompilerServices;
using Misarel.Utils;
using Misarel.Utils.WinApi;


namespace Misarel.Entities.Documents
{
	#region DocumentExecuters
	
	[DocumentTypeAttribute(DocumentType.Music)]
	[FileExtention("mp3")]
	public class MusicDocumentExecuter : DocumentExecuter
	{
	}
	#endregion
}
