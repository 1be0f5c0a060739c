/*
 * Flattens an exception graph into a lazy, depth-first sequence. Each exception comes first, then
 * a ReflectionTypeLoadException's loader exceptions, then the inner-exception chain. A null input
 * yields an empty sequence.
 */
using System;
using System.Collections.Generic;

namespace MineTro.Utils
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// ï¿½ï¿½ï¿½Ä‚Ì“Á„ï¿½ï¿½ï¿½ÌŽæ“¾(null ï¿½ÍŽæ“¾ï¿½ï¿½ï¿½È‚ï¿½)
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static IEnumerable<Exception> GetAllExceptions(Exception ex)
        {
            if (ex != null)
            {
                yield return ex;

                if (ex is System.Reflection.ReflectionTypeLoadException)
                {
                    var ex2 = (System.Reflection.ReflectionTypeLoadException)ex;
                    // Null entries in LoaderExceptions produce nothing, because the recursive call
                    // yields only for non-null input.
                    foreach (var i2 in ex2.LoaderExceptions)
                    {
                        foreach (var i3 in GetAllExceptions(i2)) yield return i3;
                    }
                }

                if (ex.InnerException != null)
                {
                    foreach (var i in GetAllExceptions(ex.InnerException)) yield return i;
                }
            }
        }
    }
}
