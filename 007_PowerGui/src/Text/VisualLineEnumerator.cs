/*
 * Produces the lines to display, one after another. With wrapping on, each logical line is
 * replaced by its SubLines, in order. With wrapping off, the logical lines are returned as they
 * are. The list is read lazily, each time the sequence is enumerated.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PowerGui.Text {
    public class VisualLineEnumerator: IEnumerable<LineRun> {
        private bool lineWrap;
        private IList<LineRun> logicalLines;

        public VisualLineEnumerator( IList<LineRun> logicalLines, bool lineWrap ) {
            this.logicalLines= logicalLines;
            this.lineWrap= lineWrap;
        }

        public IEnumerator<LineRun> GetEnumerator() {
            // This check runs only in debug builds.
            Debug.Assert( logicalLines != null );

            if( this.lineWrap ) {
                foreach( LineRun lineRun in logicalLines ) {
                    foreach( LineRun visualLine in lineRun.SubLines )
                        yield return visualLine;
                }
            } else {
                foreach( LineRun l in logicalLines)
                    yield return l;
            }

        }

        /// <summary>
        /// The non-generic interface uses the same generic iterator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }
    }
}
