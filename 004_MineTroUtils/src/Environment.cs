/*
 * Returns part of the current call stack as text, one frame per line, taken from
 * System.Environment.StackTrace after splitting on line breaks and dropping blank lines.
 */
namespace MineTro.Utils {
	using System;
	using System.Text;
	using System.Diagnostics;
	using System.Windows.Forms;

	public sealed class Environment {
		/// <summary>
		/// Passing start 1 skips this overload's own frame.
		/// </summary>
		public static string StackTrace(int count)
		{
			return StackTrace(1, count);
		}
		public static string StackTrace(int start, int count)
		{
			if(start<0) {
				throw new System.ArgumentNullException("start",start+" < 0");
			}
			string stackTrace=System.Environment.StackTrace;
			string[] lines=stackTrace.Split(new char[]{'\n','\r'}, StringSplitOptions.RemoveEmptyEntries);
			StringBuilder sb=new StringBuilder();
			// The first three lines plus start are skipped. With start 1 and count 2, entries 4
			// and 5 (zero-based) are joined. The loop stops early when the trace runs out.
			for(int i=3+start,c=0;c<count && c+i<lines.Length;c++){
				if(c>0) {
					sb.AppendLine();
				}
				sb.Append(lines[c+i]);
			}
			return sb.ToString();
		}

	}

}
