// Small working replacement for the outside MIME library's Hunny.Base namespace, which no
// registry serves. It holds only the members that Priveren.Web.Common.Utility calls.
using System;
using System.Text;

namespace Hunny.Base
{
	/// <summary>
	/// A string of raw bytes, as a MIME header carries them.
	/// </summary>
	public class ByteString
	{
		private byte[] m_Data;

		/// <summary>
		/// One byte per character: the low byte of each, for ASCII header text.
		/// </summary>
		public ByteString(string sText)
		{
			m_Data = new byte[sText.Length];
			for (int i = 0; i < sText.Length; i++)
				m_Data[i] = (byte)sText[i];
		}

		/// <summary>
		/// The text's bytes in the charset; throws for a charset .NET does not know.
		/// </summary>
		public ByteString(string sText, string sCharset)
		{
			m_Data = Encoding.GetEncoding(sCharset).GetBytes(sText);
		}

		internal ByteString(byte[] data)
		{
			m_Data = data;
		}

		public byte[] Data
		{
			get { return m_Data; }
		}

		public int Length
		{
			get { return m_Data.Length; }
		}
	}

	/// <summary>
	/// Thrown when text cannot be put into the charset asked for.
	/// </summary>
	public class CharsetException : Exception
	{
	}
}
