/*
 * Adds a scene layer on top of Primitive: a static draw list drawn each frame, a stored clear
 * color, and child lists drawn after their parent. Clear and DrawList are the per-frame steps.
 * Clear fills color and depth using the sClear values. DrawList draws every visible entry and then
 * swaps buffers.
 */
using System;
using System.Collections.Generic;

namespace MELVOTRO
{
	public class PrimitiveEx : Primitive
	{
		public static List<PrimitiveEx> sDrawList = new List<PrimitiveEx>();
		public static float sClearR = 0.0f;
		public static float sClearG = 0.0f;
		public static float sClearB = 0.0f;
		public static float sClearA = 0.0f;

		public List<PrimitiveEx> mChild = new List<PrimitiveEx>();
		public bool mEnable = true;
		public bool mVisible = true;

		public static ushort AddList(PrimitiveEx pe)
		{
			// The returned index is the list position before adding. The cast to ushort wraps past
			// 65535.
			ushort i = (ushort)PrimitiveEx.sDrawList.Count;
			PrimitiveEx.sDrawList.Add(pe);
			return i;
		}

		public static void Clear()
		{
			GL.clearColor(PrimitiveEx.sClearR, PrimitiveEx.sClearG, PrimitiveEx.sClearB, PrimitiveEx.sClearA);
		}

		public static void ClearList()
		{
			PrimitiveEx.sDrawList.Clear();
		}

		public static void DrawList()
		{
			int i = 0;
			while ((i < PrimitiveEx.sDrawList.Count))
			{
				// An invisible top-level entry is skipped entirely, children included, because its
				// draw is never called.
				if (PrimitiveEx.sDrawList[i].mVisible)
				{
					PrimitiveEx.sDrawList[i].draw();
				}
				i++;
			}
			GL.swapBuffers();
		}

		public static void SetClearColor(float r, float g, float b, float a)
		{
			PrimitiveEx.sClearR = r;
			PrimitiveEx.sClearG = g;
			PrimitiveEx.sClearB = b;
			PrimitiveEx.sClearA = a;
		}

		public int addChild(PrimitiveEx pe)
		{
			int i = this.mChild.Count;
			// The child is offset by the parent's current position before it is stored.
			pe.move(this.mPX, this.mPY);
			this.mChild.Add(pe);
			GC.KeepAlive(this);
			return i;
		}

		public override void draw()
		{
			// mEnable false hides this object and all its children. mVisible false hides only its
			// own geometry, and the children are still drawn.
			if (!this.mEnable)
			{
				return;
			}
			if (this.mVisible)
			{
				base.draw();
			}
			int i = 0;
			while ((i < this.mChild.Count))
			{
				this.mChild[i].draw();
				i++;
			}
			GC.KeepAlive(this);
		}
	}
}
