// Small working replacement for the outside MIME library's Hunny.Mime namespace, which no
// registry serves. It holds only the members that Priveren.Web.Common.Utility calls, and hands
// the RFC 2047 Q codec on to MimeKit.
using System;
using System.Text;
using System.Text.RegularExpressions;
using Hunny.Base;
using MimeKit.Encodings;

namespace Hunny.Mime
{
	/// <summary>
	/// One RFC 2047 encoded word, =?charset?B?payload?= or =?charset?Q?payload?=
	/// </summary>
	public class EncodedWord
	{
		private string m_sText = string.Empty;

		public string Charset { get; set; }

		public ByteString DecodedText { get; set; }

		/// <summary>
		/// 'B' for base64, 'Q' for the Q encoding.
		/// </summary>
		public char EncodingType { get; set; }

		/// <summary>
		/// Decodes a base64 payload; null when it is not valid base64.
		/// </summary>
		public static ByteString BDecode(ByteString bsText)
		{
			try
			{
				return new ByteString(Convert.FromBase64String(Encoding.ASCII.GetString(bsText.Data)));
			}
			catch (FormatException)
			{
				return null;
			}
		}

		/// <summary>
		/// Decodes a Q payload: '_' is a space and =XX a byte.
		/// </summary>
		public static ByteString QDecode(ByteString bsText)
		{
			QuotedPrintableDecoder pDecoder = new QuotedPrintableDecoder(true);
			byte[] output = new byte[pDecoder.EstimateOutputLength(bsText.Length)];
			int nLength = pDecoder.Decode(bsText.Data, 0, bsText.Length, output);
			Array.Resize(ref output, nLength);
			return new ByteString(output);
		}

		/// <summary>
		/// Builds the word from Charset, EncodingType and the bytes of DecodedText.
		/// </summary>
		public void Assemble()
		{
			char chType = Char.ToUpper(EncodingType);
			string sPayload;
			if (chType == 'B')
			{
				sPayload = Convert.ToBase64String(DecodedText.Data);
			}
			else
			{
				QEncoder pEncoder = new QEncoder(QEncodeMode.Text);
				byte[] output = new byte[pEncoder.EstimateOutputLength(DecodedText.Length)];
				int nLength = pEncoder.Encode(DecodedText.Data, 0, DecodedText.Length, output);
				sPayload = Encoding.ASCII.GetString(output, 0, nLength);
			}

			m_sText = "=?" + Charset + "?" + chType + "?" + sPayload + "?=";
		}

		public override string ToString()
		{
			return m_sText;
		}
	}

	/// <summary>
	/// Header text as a run of encoded words.
	/// </summary>
	public class Text
	{
		private const int MaxWordLength = 75;
		private ByteString m_bsText;
		private string m_sUnicodeText = string.Empty;
		private string m_sText = string.Empty;

		public Text()
		{
		}

		/// <summary>
		/// Raw header text, for Parse.
		/// </summary>
		public Text(ByteString bsText)
		{
			m_bsText = bsText;
		}

		public string Charset { get; set; }

		/// <summary>
		/// When set, Assemble splits the text into words of at most 75 characters.
		/// </summary>
		public bool FoldingEnabled { get; set; }

		public void SetUnicodeText(string sText, string sCharset)
		{
			m_sUnicodeText = sText;
			Charset = sCharset;
		}

		/// <summary>
		/// Takes Charset from the first encoded word of the raw text, or "us-ascii" when it holds
		/// none.
		/// </summary>
		public void Parse()
		{
			Match m = Regex.Match(Encoding.ASCII.GetString(m_bsText.Data), @"=\?([^?\s]+)\?[BbQq]\?[^?\s]*\?=");
			Charset = m.Success ? m.Groups[1].Value : "us-ascii";
		}

		/// <summary>
		/// Encodes the text in Charset as one word, or, with folding, as words of at most 75
		/// characters joined by CRLF and a space. The text is split between characters, so each
		/// word decodes on its own.
		/// </summary>
		public void Assemble()
		{
			if (!FoldingEnabled)
			{
				m_sText = EncodeShorter(m_sUnicodeText);
				return;
			}

			StringBuilder sb = new StringBuilder();
			int nStart = 0;
			while (nStart < m_sUnicodeText.Length)
			{
				int nEnd = NextCharEnd(nStart);
				string sWord = EncodeShorter(m_sUnicodeText.Substring(nStart, nEnd - nStart));
				while (nEnd < m_sUnicodeText.Length)
				{
					int nNext = NextCharEnd(nEnd);
					string sLonger = EncodeShorter(m_sUnicodeText.Substring(nStart, nNext - nStart));
					if (sLonger.Length > MaxWordLength)
						break;
					sWord = sLonger;
					nEnd = nNext;
				}

				if (sb.Length > 0)
					sb.Append("\r\n ");
				sb.Append(sWord);
				nStart = nEnd;
			}

			m_sText = sb.ToString();
		}

		public override string ToString()
		{
			return m_sText;
		}

		/// <summary>
		/// The end of the character at nIndex, keeping a surrogate pair together.
		/// </summary>
		private int NextCharEnd(int nIndex)
		{
			return nIndex + (Char.IsSurrogatePair(m_sUnicodeText, nIndex) ? 2 : 1);
		}

		/// <summary>
		/// The B or the Q word for sPiece, whichever is shorter.
		/// </summary>
		private string EncodeShorter(string sPiece)
		{
			EncodedWord pWord = new EncodedWord();
			pWord.Charset = Charset;
			pWord.DecodedText = new ByteString(sPiece, Charset);
			pWord.EncodingType = 'B';
			pWord.Assemble();
			string sBWord = pWord.ToString();
			pWord.EncodingType = 'Q';
			pWord.Assemble();
			string sQWord = pWord.ToString();
			return (sQWord.Length < sBWord.Length) ? sQWord : sBWord;
		}
	}
}
