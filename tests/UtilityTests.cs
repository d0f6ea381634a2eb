/*
 * xUnit facts that pin down Utility's output: sizes, name splitting, addresses, XML and script
 * escaping, RFC 2047 encoded words and IMAP modified base64. Most facts call Utility directly. The
 * cookie and log facts need an HttpContext, so they go through one AspNetHost, built lazily and
 * shared. That host makes a new request for each call. Expected text that holds line breaks is
 * built with the platform newline.
 */
using System;
using Hunny.Base;
using Xunit;

namespace Priveren.Web.Common.Tests
{
	public class UtilityTests
	{
		private static readonly string NL = Environment.NewLine;
		/// <summary>
		/// Lazy builds the host only when the first cookie or log fact runs, and every later call
		/// reuses it. Building it copies the output folder's DLLs into aspnet/bin, so facts that
		/// never touch it skip that work.
		/// </summary>
		private static readonly Lazy<AspNetHost> s_Host = new Lazy<AspNetHost>(AspNetHost.Create);

		[Fact]
		public void SizeShowsAmountAndUnit()
		{
			// 1536 bytes is 1536 / 1024 = 1.5 kb. 1023 is below 1024, so it stays in bytes.
			// Comparing with (1.5m).ToString() keeps the expected decimal separator in the current
			// culture.
			Assert.Equal("kb", Utility.GetCorrectDisplayUnits(1536));
			Assert.Equal((1.5m).ToString(), Utility.GetCorrectDisplayAmt(1536, 1));
			Assert.Equal("b", Utility.GetCorrectDisplayUnits(1023));
		}

		[Fact]
		public void CookieIsSetInTheResponseUnderTheUsersKey()
		{
			// The cookie name is the user name, an underscore and the key. Its expiry year must
			// equal the current year plus 100.
			Assert.Equal("ann_theme=blue;" + DateTime.Now.AddYears(100).Year, s_Host.Value.SetCookie("ann", "theme", "blue"));
		}

		[Fact]
		public void NameSplitsByCommaOrLastSpace()
		{
			string sFirst = null, sMiddle = "kept", sLast = null;
			// With a comma, the part after it is the first name and the part before it the last
			// name, both trimmed.
			Assert.True(Utility.SplitName(" Smith, John ", ref sFirst, ref sLast));
			Assert.Equal(new[] { "John", "Smith" }, new[] { sFirst, sLast });
			// The enclosing quotes are dropped and the three words fill first, middle and last in
			// order.
			Assert.True(Utility.SplitName("\"John Paul Smith\"", ref sFirst, ref sMiddle, ref sLast));
			Assert.Equal(new[] { "John", "Paul", "Smith" }, new[] { sFirst, sMiddle, sLast });
		}

		[Fact]
		public void NameRules()
		{
			string sFirst = null, sLast = null;
			// A single word goes to the last name, and the first name is set to empty.
			Assert.True(Utility.SplitName("Cher", ref sFirst, ref sLast));
			Assert.Equal(new[] { "", "Cher" }, new[] { sFirst, sLast });
			// Text of only quote marks and null both return false.
			Assert.False(Utility.SplitName("''", ref sFirst, ref sLast));
			Assert.False(Utility.SplitName(null, ref sFirst, ref sLast));
		}

		[Fact]
		public void FolderPrefixIsRemovedOnlyAtTheStart()
		{
			// The prefix is removed only when the folder name starts with it.
			Assert.Equal("Work", Utility.RemoveEmailNode("INBOX/Work", "INBOX/"));
			Assert.Equal("Old/INBOX/Work", Utility.RemoveEmailNode("Old/INBOX/Work", "INBOX/"));
		}

		[Fact]
		public void XmlIsEscapedAndUnescaped()
		{
			// The apostrophe is the one character here that stays unescaped.
			Assert.Equal("&lt;a &amp; &quot;b&quot;&gt;'", Utility.XMLEncode("<a & \"b\">'"));
			Assert.Equal("<a & \"b\">", Utility.XMLDecode("&lt;a &amp; &quot;b&quot;&gt;"));
		}

		[Fact]
		public void XmlDecodeUndoesAnEscapedEntityOnce()
		{
			// Encoding turns "&lt;" into "&amp;lt;". One decode gives back "&lt;", not "<".
			Assert.Equal("&lt;", Utility.XMLDecode(Utility.XMLEncode("&lt;")));
		}

		[Fact]
		public void LogLineLosesCommasAndIsCutShort()
		{
			// "a, b" loses its comma to become "a b", and the line is written after "System.Web:
			// ". An 81-character value is cut to 79 characters.
			Assert.Contains("System.Web: a b" + NL, s_Host.Value.WriteLog("a, b"));
			Assert.Contains("System.Web: " + new string('x', 79) + NL, s_Host.Value.WriteLog(new string('x', 81)));
		}

		[Fact]
		public void ComReleaseRefusesAnObjectThatIsNotCom()
		{
			Assert.Throws<ArgumentException>(() => Utility.FinalReleaseComObject(new object()));
		}

		[Fact]
		public void NumericIsWhatParsesAsDouble()
		{
			Assert.True(Utility.IsNumeric(12));
			Assert.False(Utility.IsNumeric("12a"));
			// An int counts as numeric, while null throws instead of returning false.
			Assert.Throws<NullReferenceException>(() => Utility.IsNumeric(null));
		}

		[Fact]
		public void ScriptSnippetsEscapeTheirValues()
		{
			Assert.Equal("<script language=\"javascript\">" + NL + "document.getElementById(\"menu\").style.display = \"no\\\"ne\";" + NL + "</script>",
				Utility.SetStyle("menu", "style.display", "no\"ne"));
			Assert.Equal("<script language=\"javascript\">" + NL + "alert('it\\'s')" + NL + "</script>", Utility.DisplayJavascriptAlert("it's"));
			Assert.Equal("\\u003c/script\\u003e\\r\\n\\\\\\u2028\\u2029", Utility.HandleJavascriptReservedChars("</script>\r\n\\\u2028\u2029"));
		}

		[Fact]
		public void TextBecomesHtmlKeepingIndentation()
		{
			// Each leading space after a CRLF becomes one &nbsp;.
			Assert.Equal("line one<br>&nbsp;&nbsp;two<br>&nbsp;three", Utility.GetHTMLString("line one\r\n  two\r\n three"));
		}

		[Fact]
		public void TextIndentedRightAfterAnEarlyBreakBecomesHtml()
		{
			Assert.Equal("a<br>&nbsp;&nbsp;b", Utility.GetHTMLString("a\r\n  b"));
			Assert.Equal("<br>&nbsp;&nbsp;x", Utility.GetHTMLString("\r\n  x"));
		}

		[Fact]
		public void AddressIsTakenFromTheAngleBrackets()
		{
			Assert.Equal("john@example.com", Utility.RefineEmailAddress("John <john@example.com>"));
			Assert.Equal("john@example.com", Utility.RefineEmailAddress("john@example.com"));
			// Brackets in the wrong order leave the text as it was.
			Assert.Equal("a> <b", Utility.RefineEmailAddress("a> <b"));
		}

		[Fact]
		public void EncodedWordsAreDecoded()
		{
			Assert.Equal("Jürgen Meyer <j@example.com>", Utility.DecodeText("=?utf-8?B?SsO8cmdlbg==?= =?ISO-8859-1?q?Meyer?= <j@example.com>"));
			Assert.Equal("Jürgen M", Utility.DecodeWord("x =?iso-8859-1?Q?J=FCrgen_M?= y"));
			Assert.True(Utility.IsWordEncoded("=?UTF-8?Q?a?="));
			Assert.False(Utility.IsWordEncoded("=?utf-8?X?a?="));
		}

		[Fact]
		public void UndecodableEncodedWordsGiveTheOriginal()
		{
			// Each of these inputs is truncated, lacks a charset, is bad base64 or names an
			// unknown charset, and comes back unchanged.
			foreach (string sText in new[] { "=?utf-8?B?SsO8", "=??B?SsO8?=", "=?utf-8?B?!!!?=", "=?no-such-charset?Q?a?=", "=?utf-8?", "=?utf-8?B" })
			{
				Assert.Equal("x " + sText, Utility.DecodeText("x " + sText));
				Assert.Equal(sText, Utility.DecodeWord(sText));
			}
			// An empty B payload decodes to an empty string, so only "a" remains.
			Assert.Equal("a", Utility.DecodeText("a=?utf-8?B??="));
			Assert.Equal("", Utility.DecodeWord("=?utf-8?B??="));
		}

		[Fact]
		public void CharsetAliasesAreMapped()
		{
			Assert.Equal("中文", Utility.DecodeText("=?GBK?B?1tDOxA==?="));
			Assert.Equal("中文", Utility.DecodeWord("=?gb18030?B?1tDOxA==?="));
			// gbk is written under the gb2312 label, and sen_850200_b as iso-8859-15, where € is
			// byte A4.
			Assert.Equal("=?gb2312?B?1tDOxA==?=", Utility.EncodeWord("中文", "gbk"));
			Assert.Equal("=?iso-8859-15?Q?=A4?=", Utility.EncodeWord("€", "sen_850200_b"));
			Assert.Equal("€", Utility.ConvertCpToUnicode("\u00a4", "SEN_850200_B"));
			Assert.Equal("日本", Utility.DecodeWord(Utility.EncodeWord("日本", "iso-2022-jp-2")));
		}

		[Fact]
		public void AsciiIsUpTo127()
		{
			Assert.True(Utility.IsAscii("a~\u007f"));
			Assert.False(Utility.IsAscii("aé"));
		}

		[Fact]
		public void WordsAreEncoded()
		{
			Assert.Equal("=?iso-8859-1?Q?J=FCrgen?=", Utility.EncodeWord("Jürgen", "iso-8859-1"));
			// An empty charset falls back to utf-8, and the newline is Q-encoded as =0A.
			Assert.Equal("=?utf-8?Q?a=0Ab?=", Utility.EncodeWord("a\nb", ""));
			Assert.Equal("Jürgen", Utility.EncodeWord("Jürgen", "us-ascii"));
			Assert.Equal("plain", Utility.EncodeWordEx("plain", "utf-8"));
			string sLong = "Grüße aus Köln und Düsseldorf, von Jürgen Meyer und Björn Müller";
			// Folded words are joined by CRLF and a space, and each must be at most 75 characters.
			// Because they are split between characters, decoding the words one by one and joining
			// the results gives the whole text back.
			string[] words = Utility.EncodeWordEx(sLong, "utf-8").Split(new[] { "\r\n " }, StringSplitOptions.None);
			Assert.True(words.Length > 1);
			string sDecoded = "";
			foreach (string sWord in words)
			{
				Assert.True(sWord.Length <= 75);
				sDecoded += Utility.DecodeWord(sWord);
			}
			Assert.Equal(sLong, sDecoded);
		}

		[Fact]
		public void UnknownCharsetCannotEncode()
		{
			Assert.Throws<CharsetException>(() => Utility.EncodeWord("é", "no-such-charset"));
		}

		[Fact]
		public void CodePageBytesBecomeUnicode()
		{
			// Each char is taken as one byte: C3 BC is the UTF-8 form of ü.
			Assert.Equal("Jürgen", Utility.ConvertCpToUnicode("J\u00c3\u00bcrgen", "utf-8"));
		}

		[Fact]
		public void EncodedNameIsSplitInItsCharset()
		{
			Assert.Equal("iso-8859-1", Utility.GetEncodingCharset("\"=?iso-8859-1?Q?J=FCrgen_Meyer?=\" <j@example.com>"));
			// Splitting happens at the Q-encoded space "_", and the first half is re-encoded as
			// its own word.
			Assert.Equal(new[] { "=?iso-8859-1?Q?J=FCrgen?=", "Meyer" }, Utility.SplitEncodedName("=?iso-8859-1?Q?J=FCrgen_Meyer?="));
			Assert.Equal(new[] { "John", "Smith" }, Utility.SplitEncodedName("John Smith"));
			Assert.Equal(new[] { "''" }, Utility.SplitEncodedName("''"));
		}

		[Fact]
		public void FindAndReplaceSkipQuotedText()
		{
			// Matches inside double quotes are ignored, so "bc" is found only after the closing
			// quote.
			Assert.False(Utility.StringFindEx("a \"b c\"", "b"));
			Assert.True(Utility.StringFindEx("a \"b c\" bc", "bc"));
			Assert.Equal("b\"a\"b", Utility.StringReplaceEx("a\"a\"a", "a", "b"));
			Assert.Equal("x-x-", Utility.StringReplaceEx("abab", "ab", "x-"));
		}

		[Fact]
		public void ImapFolderNamesUseModifiedBase64()
		{
			// Ä is U+00C4, UTF-16 bytes 00 C4, which give base64 "AMQ" inside & and -. U+03FF
			// gives "A/8", with "/" written as ",".
			Assert.Equal("&AMQ-", Utility.ModBase64Encode("Ä"));
			Assert.Equal("&A,8-", Utility.ModBase64Encode("\u03ff"));
			Assert.Equal("\u03ff", Utility.ModBase64Decode("A,8"));
			// "&-" stands for a plain &. A lone & with no closing dash stays as it is.
			Assert.Equal("Entwürfe & x&y", Utility.DecodeModBase64Text("Entw&APw-rfe &- x&y"));
		}

		[Fact]
		public void ModifiedBase64RunOf4nPlus1IsRefused()
		{
			// An empty run decodes to "&". A run of 4n+1 characters, such as 5, cannot end on a
			// whole byte and throws.
			Assert.Equal("&", Utility.ModBase64Decode(""));
			Assert.Throws<FormatException>(() => Utility.ModBase64Decode("AMQAA"));
		}
	}
}
