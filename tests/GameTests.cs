/*
 * Drives the game form in-process through reflection: Tick runs OnPaint with no event args, and
 * Press sends key down and key up with one Tick after each. Assertions read the SCR_mName cell
 * grid and Module1's static stage, life, player position and mMuteki fields.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The 003 game (tut game): the Form tut runs, driven by key events and its own paint/tick path.
	/// </summary>
	public class GameTests
	{
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		// The form, shown, with its frame clock set back so every paint is a due frame.
		static Program Start()
		{
			var f = new Program();
			f.Show();
			typeof(Program).GetField("mTickCount", Any).SetValue(f, Environment.TickCount - 100000000);
			Tick(f);
			Tick(f);
			return f;
		}

		static void Tick(Program f, int n = 1)
		{
			for (int i = 0; i < n; i++)
				typeof(Program).GetMethod("OnPaint", Any).Invoke(f, new object[] { null });
		}

		static void Press(Program f, Keys k, int times = 1)
		{
			for (int i = 0; i < times; i++)
			{
				typeof(Program).GetMethod("OnKeyDown", Any).Invoke(f, new object[] { new KeyEventArgs(k) });
				Tick(f);
				typeof(Program).GetMethod("OnKeyUp", Any).Invoke(f, new object[] { new KeyEventArgs(k) });
				Tick(f);
			}
		}

		/// <summary>
		/// The grid is row-major with 11 cells per row, so (10,2) is index 2*11+10 = 32.
		/// </summary>
		static byte Name(Program f, int x, int y) => ((byte[])typeof(Program).GetField("SCR_mName", Any).GetValue(f))[y * 11 + x];

		[Fact]
		public void GameOpensOnStage1WithThePlayerAtTheStart()
		{
			using (var f = Start())
			{
				Assert.True(f.Visible);
				Assert.NotNull(typeof(Program).GetField("mBG", Any).GetValue(f));
				Assert.Equal(1, Module1.mStage);
				Assert.Equal(3, Module1.mLife);
				Assert.Equal(4 + 1, Name(f, 0, 0));	// player facing right
				Assert.Equal(1, Name(f, 10, 2));	// goal
				Assert.Equal(2, Name(f, 5, 0));		// hazard
			}
		}

		[Fact]
		public void ArrowKeysMoveThePlayerOneCellAndNotOffTheScreen()
		{
			using (var f = Start())
			{
				// Cell codes used by these tests: 0 empty, 1 goal, 2 hazard, and for the player 4
				// plus its direction (1 right, 2 down, 3 left).
				Press(f, Keys.Down);
				Assert.Equal(0, Name(f, 0, 0));
				Assert.Equal(4 + 2, Name(f, 0, 1));
				Press(f, Keys.Left);
				// Left from column 0 keeps mPX at 0 but turns the player to face left (4+3).
				Assert.Equal(0, Module1.mPX);
				Assert.Equal(4 + 3, Name(f, 0, 1));
				Press(f, Keys.Right);
				Assert.Equal(1, Module1.mPX);
				Assert.Equal(1, Module1.mPY);
			}
		}

		[Fact]
		public void TheGoalAdvancesTheStage()
		{
			using (var f = Start())
			{
				// Three steps down and ten right reach (10,3); Up then steps onto the goal at
				// (10,2).
				Press(f, Keys.Down, 3);
				Press(f, Keys.Right, 10);
				Press(f, Keys.Up);
				Assert.Equal(2, Module1.mStage);
				Assert.Equal(0, Module1.mPX);
				Assert.Equal(0, Module1.mPY);
				Assert.Equal(2, Name(f, 3, 0));		// stage 2 layout
				Assert.Equal(1, Name(f, 10, 3));
			}
		}

		[Fact]
		public void AHazardCostsALifeThenThePlayerBlinksUnhurt()
		{
			using (var f = Start())
			{
				// The fifth Right would enter the hazard at (5,0); the player stays on (4,0) and
				// loses one life.
				Press(f, Keys.Right, 5);
				Assert.Equal(2, Module1.mLife);
				Assert.Equal(4, Module1.mPX);
				Assert.Equal(0, Name(f, 4, 0));
				// After 31 more frames mMuteki is 30, which is even, so the player is drawn; one
				// tick later it is odd and the cell is blank.
				Tick(f, 31);
				Assert.Equal(30, Module1.mMuteki);
				Assert.Equal(4 + 1, Name(f, 4, 0));
				Tick(f);
				Assert.Equal(0, Name(f, 4, 0));		// blink: odd mMuteki draws nothing
				// While mMuteki is still counting, walking into the hazard costs no life.
				Press(f, Keys.Right);
				Assert.Equal(2, Module1.mLife);
				// After 27 more frames the player is drawn steadily again, and the next hit costs
				// a life.
				Tick(f, 27);
				Assert.Equal(4 + 1, Name(f, 4, 0));
				Press(f, Keys.Right);
				Assert.Equal(1, Module1.mLife);
			}
		}

		[Fact]
		public void SetVisibleHidesTheTextLabelOfItsRecord()
		{
			using (var f = Start())
			{
				var list = (System.Collections.Generic.List<MELVOTRO.PrimitiveEx>)typeof(Program).GetField("TXT_mList", Any).GetValue(f);
				// Passing 0 as the second argument hides record 13.
				typeof(Program).GetMethod("TXT_setVisible", Any).Invoke(f, new object[] { (byte)13, (byte)0 });	// record 13: "LIFE"
				Assert.False(list[13].mVisible);
			}
		}

		[Fact]
		public void WithNoLivesLeftItStartsAgainFromStage1()
		{
			using (var f = Start())
			{
				Press(f, Keys.Down, 3);
				Press(f, Keys.Right, 10);
				Press(f, Keys.Up);
				Press(f, Keys.Right, 3);
				// After stage 2 is reached, three Rights hit its hazard at (3,0), leaving 2 lives;
				// each pass waits out the blink and hits again, leaving 0; 32 more frames then
				// restart stage 1 with 3 lives.
				for (int i = 0; i < 2; i++)
				{
					Tick(f, 32 + 30);
					Press(f, Keys.Right);
				}
				Assert.Equal(0, Module1.mLife);
				Tick(f, 32);
				Assert.Equal(1, Module1.mStage);
				Assert.Equal(3, Module1.mLife);
				Assert.Equal(2, Name(f, 5, 0));
			}
		}
	}
}
