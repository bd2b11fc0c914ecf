/*
 * Runs each case on both IniFile types through reflection (a text constructor, setString,
 * getString and Text), so the two are held to the same output. The cases pin where setString
 * writes a line: a new section after a last key line that has no newline, and a new key in an
 * existing section ahead of the blank lines that follow it.
 */
using System;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The two IniFile classes, called in-process: IxtaDor's (TU-Paint's dalleza.ini) and ObdaTor's (Model's ini).
	/// Both take the same steps, so each case runs on both.
	/// </summary>
	public class IniFileTests
	{
		/// <summary>
		/// A null text selects the parameterless constructor, which gives an ini with no lines.
		/// </summary>
		static object New(Type type, string text) => text == null ? Activator.CreateInstance(type) : Activator.CreateInstance(type, text);
		static void Set(object ini, string section, string key, string value) => ini.GetType().GetMethod("setString").Invoke(ini, new object[] { section, key, value });
		static string Get(object ini, string section, string key) => (string)ini.GetType().GetMethod("getString").Invoke(ini, new object[] { section, key });
		static string Text(object ini) => (string)ini.GetType().GetProperty("Text").GetValue(ini);

		[Theory]
		[InlineData(typeof(IxtaDor.IniFile))]
		[InlineData(typeof(ObdaTor.IniFile))]
		public void SetStringOnAnIniFileWithNoLinesAddsTheSectionAndTheKey(Type type)
		{
			object ini = New(type, null);
			Set(ini, "S", "k", "1");
			Assert.Equal("[S]\r\nk=1", Text(ini));
		}

		[Theory]
		[InlineData(typeof(IxtaDor.IniFile))]
		[InlineData(typeof(ObdaTor.IniFile))]
		public void ANewSectionAfterAKeyLineWithNoNewlineLeavesThatKeyInItsSection(Type type)
		{
			object ini = New(type, "[A]\r\nK=1");
			Set(ini, "B", "k", "2");
			Assert.Equal("1", Get(ini, "A", "K"));
			Assert.Equal("[A]\r\nK=1\r\n[B]\r\nk=2", Text(ini));
		}

		[Theory]
		[InlineData(typeof(IxtaDor.IniFile))]
		[InlineData(typeof(ObdaTor.IniFile))]
		public void AKeyAddedToTheSectionBeforeANewOneStaysInItsSection(Type type)
		{
			// The expected text puts J=3 straight after K=1, ahead of the blank lines, and
			// getString(A, k) is null because k was set only in B.
			object ini = New(type, "[A]\r\nK=1\r\n\r\n\r\n");
			Set(ini, "B", "k", "2");
			Set(ini, "A", "J", "3");
			Assert.Null(Get(ini, "A", "k"));
			Assert.Equal("[A]\r\nK=1\r\nJ=3\r\n\r\n[B]\r\nk=2\r\n\r\n", Text(ini));
		}
	}
}
