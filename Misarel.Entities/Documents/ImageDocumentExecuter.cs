/*
 * Registers the Image executer for PNG, GIF, JPG, JPEG and BMP files; it keeps the base launch
 * behaviour.
 */
using System.Runtime.CompilerServices;
using Misarel.Utils;
using Misarel.Utils.WinApi;

namespace Misarel.Entities.Documents
{
	#region DocumentExecuters
	
	[DocumentTypeAttribute(DocumentType.Image)]
	[FileExtention("png")]
	[FileExtention("gif")]
	[FileExtention("jpg")]
	[FileExtention("jpeg")]
	[FileExtention("bmp")]
	public class ImageDocumentExecuter : DocumentExecuter
	{
	}
	
	#endregion
}
