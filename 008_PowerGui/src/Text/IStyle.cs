/*
 * Cloneable style contract whose Apply takes a model style and a flag and returns a style.
 */
using System;

namespace PowerGui.Text
{
	public interface IStyle : ICloneable
	{
		IStyle Apply(IStyle model, object flag);
	}
}
