using System.Collections.ObjectModel;

namespace AdHocQ {

    /// <summary>
    /// Static functions helping with the join window, designed
    /// to make unit testing feasible.
    /// </summary>
    public sealed class WindowTableJoinHelper {

        /// <summary>
        /// Private default constructor so this can't be instantiated.
        /// </summary>
        private WindowTableJoinHelper() { }

        /// <summary>
        /// Chooses a suggested default pair of columns to use to join two tables.
        /// </summary>
        /// <param name="column1List">Candidate left-hand-side columns.</param>
        /// <param name="column2List">Candidate right-hand-side columns.</param>
        /// <param name="oldSuggestedColumn1">Previously suggested left-hand-side column.</param>
        /// <param name="oldSuggestedColumn2">Previously suggested right-hand-side column.</param>
        /// <returns>The two suggested columns.</returns>
        public static SuggestedJoinColumns ChooseSuggestedColumns(
            ReadOnlyCollection<QualifiedColumn> column1List,
            ReadOnlyCollection<QualifiedColumn> column2List,
            QualifiedColumn oldSuggestedColumn1,
            QualifiedColumn oldSuggestedColumn2) {

            // Suggest matching name.
            for (int i = 0; i < column1List.Count; i++) {
                string bare1 = column1List[i].BareColumn;
                for (int j = 0; j < column2List.Count; j++) {
                    string bare2 = column2List[j].BareColumn;
                    // Exact, case-sensitive match on the bare column name; the first pair in list
                    // order wins, for example "Id" in both lists.
                    if (bare1 == bare2) {
                        QualifiedColumn suggested1 = column1List[i];
                        QualifiedColumn suggested2 = column2List[j];
                        return new SuggestedJoinColumns(suggested1, suggested2);
                    }
                }
            }

            // No matches - keep previous suggested choice if possible, else just stick to suggestions.
            QualifiedColumn fallback1 = ChooseSuggestedColumn(column1List, oldSuggestedColumn1);
            QualifiedColumn fallback2 = ChooseSuggestedColumn(column2List, oldSuggestedColumn2);
            return new SuggestedJoinColumns(fallback1, fallback2);
        }

        /// <summary>
        /// Choose a reasonable qualified column from the specified possible list.
        /// </summary>
        /// <param name="columnList">Possibilities.</param>
        /// <param name="oldSuggestedColumn">Previous suggested column.</param>
        /// <returns>Proposed column to use in future.</returns>
        private static QualifiedColumn ChooseSuggestedColumn(ReadOnlyCollection<QualifiedColumn> columnList,
            QualifiedColumn oldSuggestedColumn) {

            // Null tells the caller there is no column on this side to suggest.
            if (columnList.Count == 0) {
                return null;
            }

            // Keep last suggested choice if possible.
            if (columnList.Contains(oldSuggestedColumn)) {
                return oldSuggestedColumn;
            }

            // Otherwise suggest first column in list.
            return columnList[0];
        }
    }
}
