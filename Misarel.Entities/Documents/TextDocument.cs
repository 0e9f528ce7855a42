/*
 * Registers three Text executers: TXT; the Office formats DOC, XLS, DOCX and XLSX; and PDF. The
 * last two derive from the TXT executer but add no behaviour.
 */
using Misarel.Utils;
using Misarel.Utils.WinApi;

namespace Misarel.Entities.Documents
{
	#region DocumentExecuters
	[DocumentTypeAttribute(DocumentType.Text)]
	[FileExtention("txt")]
	public class TxtDocumentExecuter : DocumentExecuter
	{
	}
	
	[DocumentTypeAttribute(DocumentType.Text)]
	[FileExtention("doc"), FileExtention("xls"), FileExtention("docx"), FileExtention("xlsx")]
	public class OfficeDocumentExecuter : TxtDocumentExecuter
	{
	}
	
	[DocumentTypeAttribute(DocumentType.Text)]
	[FileExtention("pdf")]
	public class PdfDocumentExecuter : TxtDocumentExecuter
	{
	}

	#endregion
}
