using System;

namespace Obtanix.ToolKit.ToolSpecification
{
	/// <summary>
	/// This exception is thrown when the current renderer cannot be popped to the root renderer.
	/// </summary>
	class InvalidXmlRendererNavigationException : Exception
	{
		public InvalidXmlRendererNavigationException()
		{
		}

		/// <summary>
		/// s becomes the exception's Message.
		/// </summary>
		public InvalidXmlRendererNavigationException(string s) : base(s)
		{
		}
	}
}
