/*
 * Tests ActionClassContainer with RecordingAction, an action class that counts its constructions
 * in Made and logs each hook it receives in Calls. This lets a test check that the container
 * builds an action class once per page and forwards each page event to it in order. Other cases
 * cover the lowercase fenritro container giving a page its action class again after disposal, and
 * a page that has no action class at all.
 */
using System.Collections;
using System.Collections.Generic;
using FenriTro;
using Xunit;

namespace FenriTroTests
{
	public class RecordingAction : ActionClass
	{
		/// <summary>
		/// Made and Calls are static, so they outlast each test and each instance; the first test
		/// resets both before using them.
		/// </summary>
		public static int Made;
		public static List<string> Calls = new List<string>();

		public RecordingAction() { Made++; }

		protected override void DoBeforeDisplay(string strXmlMCContext) { Calls.Add("DoBeforeDisplay " + strXmlMCContext); }

		protected override bool ValidatePageBeforeSavePoints(Hashtable pageInputs, out string strErrorMessage)
		{
			Calls.Add("ValidatePageBeforeSavePoints " + pageInputs["login"]);
			// This hook always refuses, so the test can see both the false result and the message
			// pass through the container.
			strErrorMessage = "login refused";
			return false;
		}

		protected override bool ValidatePageAfterSavePoint(string strSavePointName, string strXmlMCContext, out string strErrorMessage)
		{
			Calls.Add("ValidatePageAfterSavePoint " + strSavePointName);
			strErrorMessage = "";
			return true;
		}

		protected override void DoAfterContextSave(string strXmlMCContext) { Calls.Add("DoAfterContextSave " + strXmlMCContext); }
	}

	public class ActionClassContainerTests
	{
		[Fact]
		public void ActionClassOfAnotherAssemblyIsMadeOncePerPageAndCalled()
		{
			var container = new ActionClassContainer();
			RecordingAction.Made = 0;
			RecordingAction.Calls.Clear();
			Assert.True(container.InstantiateActionClass("FenriTroTests.RecordingAction", "registrationJS"));
			// A second request for the same page gives false and builds nothing, as Made staying
			// at 1 shows.
			Assert.False(container.InstantiateActionClass("FenriTroTests.RecordingAction", "registrationJS"));
			Assert.Equal(1, RecordingAction.Made);

			string message;
			container.DoBeforeDisplay("registrationJS", "<context/>");
			Assert.False(container.ValidatePageBeforeSavePoints("registrationJS", new Hashtable { { "login", "jo" } }, out message));
			Assert.Equal("login refused", message);
			Assert.True(container.ValidatePageAfterSavePoint("registrationJS", "signup", "<context/>", out message));
			container.DoAfterContextSave("registrationJS", "<saved/>");
			Assert.Equal(new[] { "DoBeforeDisplay <context/>", "ValidatePageBeforeSavePoints jo", "ValidatePageAfterSavePoint signup", "DoAfterContextSave <saved/>" }, RecordingAction.Calls);
		}

		[Fact]
		public void OtherVersionGivesADisposedPageItsActionClassAgain()
		{
			// FenriTro.dll holds no action class; any of its classes with a public constructor will do.
			var container = new fenritro.ActionClassContainer();
			Assert.True(container.instantiateActionClass("fenritro.ActionClassContainer", "registrationJS"));
			Assert.True(container.disposeActionClass("registrationJS"));
			Assert.True(container.instantiateActionClass("fenritro.ActionClassContainer", "registrationJS"));
		}

		[Fact]
		public void PageWithoutActionClassIsValid()
		{
			var container = new ActionClassContainer();
			string message;
			// With no action class for firstpage, both validations pass with an empty message, and
			// DoBeforeDisplay runs without throwing.
			Assert.True(container.ValidatePageBeforeSavePoints("firstpage", new Hashtable(), out message));
			Assert.Equal("", message);
			Assert.True(container.ValidatePageAfterSavePoint("firstpage", "signup", "<context/>", out message));
			container.DoBeforeDisplay("firstpage", "<context/>");
		}
	}
}
