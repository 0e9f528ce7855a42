/*
 * Defines the two class attributes that register a document executer. One gives its file
 * extensions, which may repeat and are stored trimmed and upper-cased. The other gives its single
 * document type, which must not be Unknow.
 */
using System;

namespace Misarel.Entities.Documents
{
    [AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class FileExtentionAttribute : Attribute
    {
        public FileExtentionAttribute(string extention)
        {
            // A null extention throws NullReferenceException here.
            FileExtention = extention.Trim().ToUpper();
        }
        
        public string FileExtention { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class DocumentTypeAttribute : Attribute
    {
        public DocumentTypeAttribute(DocumentType docType)
        {
            if (docType == DocumentType.Unknow)
                throw new ArgumentException("docType");
            DocumentType = docType;
        }
        
        public DocumentType DocumentType { get; private set; }
    }
}
