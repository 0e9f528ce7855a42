/*
 * Walks a tree of branches and sheets whose one-level children and filters come from a subclass.
 * GetBrances and GetSheets return matching nodes from one level or the whole subtree. Each
 * accepted node raises Populate as its level is read. An exception while reading a level raises
 * PopulateExceptionOccurred. A handler can set Throw to abort with PopulateException; otherwise
 * that level yields nothing and the walk goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Misarel.Utils
{
    public abstract class TreePopulator<T>
    {
        /// <summary>
        /// level is 0 for the direct children of the start node and grows by one per step down.
        /// </summary>
        protected abstract bool BranchPattern(T branch, int level);
        protected abstract bool SheetPattern(T sheet);
        protected abstract IEnumerable<T> GetBrancesTopOnly(T parentBranch);
        /// <summary>
        /// Both TopOnly methods give only the direct children of parentBranch; the descent into
        /// deeper levels is done by this class.
        /// </summary>
        protected abstract IEnumerable<T> GetSheetsTopOnly(T parentBranch);

        #region PopulateEventArgs
        public class PopulateEventArgs : EventArgs
        {
            internal PopulateEventArgs(T node, bool isSheet)
            {
                Node = node;
                IsSheet = isSheet;
            }
            public T Node { get; private set; }
            public bool IsSheet { get; private set; }
        }
        #endregion
        
        #region Populate
        public event EventHandler<PopulateEventArgs> Populate;
        protected virtual void OnPopulate(PopulateEventArgs e)
        {
            var tmp = Populate;
            if (tmp != null)
                tmp(this, e);
        }
        #endregion

        #region PopulateExceptionEventArgs
        public class PopulateExceptionEventArgs : PopulateEventArgs
        {
            internal PopulateExceptionEventArgs(T branch, Exception exception)
                : base(branch,false)
            {
                Exception = exception;
            }
            /// <summary>
            /// If a handler leaves ErrorMessage null, the exception text names the failing node
            /// instead.
            /// </summary>
            public string ErrorMessage { get; set; }
            public Exception Exception { get; private set; }
            /// <summary>
            /// Set by a handler to turn the reported error into a PopulateException; left false,
            /// the failing level is skipped.
            /// </summary>
            public bool Throw { get; set; }
        }
        #endregion

        #region PopulateExceptionOccurred
        public event EventHandler<PopulateExceptionEventArgs> PopulateExceptionOccurred;
        protected virtual void OnPopulateExceptionOccurred(PopulateExceptionEventArgs e)
        {
            var tmp = PopulateExceptionOccurred;
            if (tmp != null)
                tmp(this, e);
        }
        #endregion

        #region PopulateException
        public class PopulateException : Exception
        {
            internal PopulateException(PopulateExceptionEventArgs arg)
                : base(
                    arg.ErrorMessage ?? String.Format("Ошибка при сканировании. Узел: {0}", arg.Node) ,
                    arg.Exception
                    )
            {
                Branch = arg.Node;
            }
            public T Branch { get; private set; }
        }
        #endregion


        /// <summary>
        /// Branches come one whole level before its descendants: for root R with children A and B,
        /// where A has child C, the result is A, B, C.
        /// </summary>
        public IEnumerable<T> GetBrances(T parentBranch, bool topOnly = false)
        {
            return GetBrances(parentBranch, topOnly, 0);
        }

        private IEnumerable<T> GetBrances(T parentBranch, bool topOnly, int level)
        {
            try
            {
                // This level is read here, so its exceptions reach the catch below; each deeper
                // level is read, with its own catch, when the caller gets to it.
                IEnumerable<T> result =
                    GetBrancesTopOnly(parentBranch)
                    .Where(b => BranchPattern(b, level))
                    .Select(s =>
                    {
                        // Populate fires during the ToList below, so a level's handlers run before
                        // the caller receives its result.
                        OnPopulate(new PopulateEventArgs(s, false));
                        return s;
                    }).ToList();

                if (!topOnly)
                {
                    // The list is read twice, once for the branches themselves and again when
                    // descending into them; Populate runs once per branch.
                    result = result.Concat(result.SelectMany(s => GetBrances(s, topOnly, level + 1)));
                }
                return result;
            }
            catch (PopulateException)
            {
                // A PopulateException raised while reading this level is passed on untouched
                // instead of going through OnError.
                throw;
            }
            catch (Exception ex)
            {
                return OnError(ex, parentBranch);
            }
        }

        public IEnumerable<T> GetSheets(T parentBranch, bool topOnly = false)
        {
            return GetSheets(parentBranch, topOnly, 0);
        }

        private IEnumerable<T> GetSheets(T parentBranch, bool topOnly, int level)
        {
            try
            {
                // Sheets are filtered without a level, unlike branches.
                IEnumerable<T> result = 
                    GetSheetsTopOnly(parentBranch)
                    .Where(SheetPattern)
                    .Select(s =>
                    {
                        OnPopulate(new PopulateEventArgs(s,true));
                        return s;
                    }).ToList();
                if (!topOnly)
                {
                    // Child branches are filtered at this call's level, as in GetBrances (0 for
                    // direct children), and read here so their exceptions reach the catch below.
                    result = result.Concat(
                        GetBrancesTopOnly(parentBranch)
                        .Where(b => BranchPattern(b, level))
                        .ToList()
                        .SelectMany(s => GetSheets(s, topOnly, level + 1))
                        );
                }
                return result;
            }
            catch (PopulateException)
            {
                throw;
            }
            catch (Exception ex)
            {
                return OnError(ex, parentBranch);
            }
        }

        /// <summary>
        /// The args carry the parent whose children could not be read, not a child node.
        /// </summary>
        private IEnumerable<T> OnError(Exception ex, T parentBranch)
        {
            PopulateExceptionEventArgs arg = new PopulateExceptionEventArgs(parentBranch, ex);
            OnPopulateExceptionOccurred(arg);
            if (arg.Throw)
                throw new PopulateException(arg);
            // An empty result lets siblings of the failing node still be walked.
            return Enumerable.Empty<T>();
        }

    }
}
