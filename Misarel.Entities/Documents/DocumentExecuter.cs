/*
 * Maps a file's extension to a document executer found by reflection, then opens the file through
 * that executer. When the type is first used, _allExts collects the types derived from
 * DocumentExecuter, groups them by their DocumentTypeAttribute and keeps each type's upper-cased
 * extensions. CreateExecuter strips the dot from the extension and searches all groups for it. It
 * then instantiates the matching type and stores the path and extension on it. Static queries list
 * the extensions of a document type and the document types that have executers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using Misarel.Utils;

namespace Misarel.Entities.Documents
{
    /// <summary>
    /// This class provides ways to script the execute of the documents.
    /// When you implement some way of reading the information of documents, you should use this class and some inherited 
    /// classes.
    /// </summary>
    public abstract class DocumentExecuter
    {
        /// <summary>
        /// Returns null when no executer lists the extension, as for "report.xyz". For "photo.jpg"
        /// the extension becomes JPG, and an ImageDocumentExecuter comes back with FullFilename
        /// set.
        /// </summary>
        public static DocumentExecuter CreateExecuter(FileInfo fileinfo)
        {
            if (fileinfo == null)
                throw new ArgumentNullException("fileinfo");
            
            // fileinfo.Extension already holds the dot (".jpg"). RemoveDot strips every dot and
            // trims, giving "jpg", or "" for a file without an extension.
            var ext = RemoveDot(Path.GetExtension(fileinfo.Extension));
            var res = GetExecuterType(ext);
            if (res != null)
                res.FullFilename = fileinfo.FullName;
            return res;
        }
        
        static string RemoveDot(string str)
        {
            return string.IsNullOrWhiteSpace(str) ? "" : str.Replace(".", "").Trim();
        }
        
        static DocumentExecuter GetExecuterType(string ext)
        {
            // Upper-casing matches the form FileExtentionAttribute stores, so "jpg" and "JPG"
            // reach the same executer.
            var uext = ext.Trim().ToUpper();
            // SingleOrDefault throws InvalidOperationException if two executer types list the same
            // extension, so each extension must belong to one type only.
            var executerExts = _allExts.SelectMany(x => x.ExecuterFileExtentions)
                .SingleOrDefault(e => e.FileExtentions.Contains(uext));
            if (executerExts == null)
                return null;
            // The true argument allows a non-public parameterless constructor; a type with no
            // parameterless constructor makes this call throw.
            var res = (DocumentExecuter)Activator.CreateInstance(executerExts.ExecuterType, true);
            res.FileExt = uext;
            return res;
        }
        
        /// <summary>
        /// Built once, before first use. Types without DocumentTypeAttribute map to Unknow and are
        /// dropped here, so CreateExecuter can never create them.
        /// </summary>
        private static readonly DocumentFileExtentions[] _allExts = 
            GetExecuterTypes()
            .Select(t => new { Type = t, DocumentType = GetDocumentTypeByExecuter(t), exts = GetFileExtentions(t), })
            .Where(x => x.DocumentType != DocumentType.Unknow)
            .GroupBy(fe => fe.DocumentType)
            .Select(g => new DocumentFileExtentions(g.Key, g.Select(x => new ExecuterFileExtentions(x.Type, x.exts))))
            .ToArray();
        
        private static IEnumerable<Type> GetExecuterTypes()
        {
            return ReflectionHelper.GetDerivedTypes(typeof(DocumentExecuter), true, true);
        }
        
        private static DocumentType GetDocumentTypeByExecuter(Type executer)
        {
            var attrib = ReflectionHelper.GetAttribute<DocumentTypeAttribute>(executer, false);
            return attrib == null ? DocumentType.Unknow : attrib.DocumentType;
        }
        
        private static IEnumerable<string> GetFileExtentions(Type executer)
        {
            return ReflectionHelper.GetAttributes<FileExtentionAttribute>(executer, false).Select(a => a.FileExtention);
        }
        
        public static ICollection<string> GetExtensionsForDocumentType(DocumentType documentType)
        {
            // A document type with no registered executer yields an empty array, not null.
            var documentExts = _allExts.FirstOrDefault(e => e.DocumentType == documentType);
            return documentExts == null ? 
                new string[0] : 
                   documentExts.ExecuterFileExtentions.SelectMany(e => e.FileExtentions).ToArray();
        }
        
        public static ICollection<DocumentType> GetActualDocumentTypes()
        {
            return _allExts.Where(e => e.ExecuterFileExtentions.Any()).Select(e => e.DocumentType).ToArray();
        }
        
        /// <summary>
        /// Хранит список расширений, поддеживаемых некотоым типом документа.
        /// </summary>
        private class DocumentFileExtentions
        {
            public DocumentFileExtentions(DocumentType docType, IEnumerable<ExecuterFileExtentions> exts)
            {
                DocumentType = docType;
                ExecuterFileExtentions = exts.ToArray();
            }
            
            public DocumentType DocumentType { get; private set; }
            
            public ExecuterFileExtentions[] ExecuterFileExtentions { get; private set; }
            
            public IEnumerable<string> FileExtentions {
                get { return ExecuterFileExtentions.SelectMany(e => e.FileExtentions); }
            }
        }

        private class ExecuterFileExtentions
        {
            public ExecuterFileExtentions(Type execType, IEnumerable<string> exts)
            {
                ExecuterType = execType;
                FileExtentions = exts.ToArray();
            }
            
            public Type ExecuterType { get; private set; }
            
            public string[] FileExtentions { get; private set; }
        }

        #region Properties
        
        /// <summary>
        /// Both values are set only by CreateExecuter; an executer built any other way leaves them
        /// null.
        /// </summary>
        public string FullFilename { get; private set; }
        public string FileExt { get; private set; }
        
        public DocumentType GetDocumentType()
        {
            // Reads the attribute of the runtime subclass, so a PdfDocumentExecuter reports Text.
            return GetDocumentTypeByExecuter(GetType());
        }
        #endregion
        
        #region Executers
        
        public virtual Process Execute()
        {
            // Passes the stored path to Process.Start, which can return null when no new process
            // resource is started.
            return Process.Start(FullFilename);
        }
        
        public virtual Func<string, bool> GetSavedPropertyPredicate()
        {
            // The default accepts every string; subclasses can override it to filter.
            return (string s) => true;
        }
        #endregion
    }
}
