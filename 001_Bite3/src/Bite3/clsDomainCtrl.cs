/*
 * Makes a TextBox act as a spin box over a list of strings: Up moves to the next item and Down to
 * the previous one, stopping at either end. The control keeps its own shallow copy of the list and
 * the current index, with -1 meaning there is no item and the box is blank. Setup hooks the box's
 * KeyDown and shows the starting item, Update swaps in a new list and jumps to its first item, and
 * Draw paints an up/down button beside the box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace Bite3 
{
	public class clsDomainCtrl
	{
		#region private vars

		private ArrayList		mcolItems;
		private int				miVal;

		#endregion

		#region Constructors

		public clsDomainCtrl()
		{
			mcolItems = null;
			miVal = -1;
		}
		#endregion

		#region Public methods

		/// <summary>
		/// An index past the end is clamped to the last item; for 5 items, iVal 9 gives index 4.
		/// </summary>
		public void Setup(TextBox sender, Int32 iVal, ArrayList colItems)
		{
			//assume valid sender and index
			sender.KeyDown += new KeyEventHandler(KeyDown);
			// Cloning means later changes to the caller's list do not change the items shown here.
			mcolItems = null;
			if(colItems != null)
				mcolItems = (ArrayList)colItems.Clone();

			if(mcolItems != null && mcolItems.Count > 0)
			{
				miVal = iVal;
				if(miVal >= mcolItems.Count)
					miVal = mcolItems.Count - 1;
			}
			else
				miVal = -1;

			if(miVal > -1)
				sender.Text = (string)mcolItems[miVal];
			else
				sender.Text = "";

		}
		#endregion

		public void Update(TextBox sender, ArrayList colItems)
		{
			mcolItems = null;
			if(colItems != null)
				mcolItems = (ArrayList)colItems.Clone();
			
			miVal = -1;
			if(mcolItems != null && mcolItems.Count > 0)
				miVal = 0;
			
			if(miVal > -1)
				sender.Text = (string)mcolItems[miVal];
			else
				sender.Text = "";
		}

		public int GetValue()
		{
			return miVal;
		}

		/// <summary>
		/// Returns an empty string when there is no item, so callers need not check GetValue first.
		/// </summary>
		public string GetText()
		{
			string strVal = "";
			if(miVal > -1)
				strVal = (string)mcolItems[miVal];

			return strVal;
		}

		#region Private methods

		private void KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				// With no list the keys are ignored, which also keeps mcolItems from being read
				// while null.
				if(miVal > -1)
				{
					if(e.KeyCode == Keys.Up)
					{
						miVal += 1;
						if(miVal >= mcolItems.Count)
							miVal = mcolItems.Count - 1;
						((TextBox)sender).Text = (string)mcolItems[miVal];
					}
					else if(e.KeyCode == Keys.Down)
					{
						miVal -= 1;
						if(miVal < 0)
							miVal = 0;
						((TextBox)sender).Text = (string)mcolItems[miVal];
					}
				}
			}
			catch(Exception exc)
			{
				utility.LogError("clsDomainCtrl.KeyDown", exc.Message);
			}
		}
		#endregion

		/// <summary>
		/// Draws a 15 by 21 pixel box against the right edge of the text box, split across at y+11,
		/// with a small up arrow in the top half and a down arrow in the bottom half, matching the
		/// Up and Down keys.
		/// </summary>
		public static void Draw(TextBox txtBox, Graphics gGraphics, Pen pPen)
		{
			int x, y;

			x = txtBox.Location.X + txtBox.Size.Width;
			y = txtBox.Location.Y;

			gGraphics.DrawLine(pPen, x, y, x+15, y);
			gGraphics.DrawLine(pPen, x+15, y, x+15, y+21);
			gGraphics.DrawLine(pPen, x+15, y+21, x, y+21);
			gGraphics.DrawLine(pPen, x, y+21, x, y);
			gGraphics.DrawLine(pPen, x, y+11, x+15, y+11);

			gGraphics.DrawLine(pPen, x+7, y+6, x+8, y+6);
			gGraphics.DrawLine(pPen, x+6, y+7, x+9, y+7);
			gGraphics.DrawLine(pPen, x+5, y+8, x+10, y+8);

			gGraphics.DrawLine(pPen, x+5, y+14, x+10, y+14);
			gGraphics.DrawLine(pPen, x+6, y+15, x+9, y+15);
			gGraphics.DrawLine(pPen, x+7, y+16, x+8, y+16);



		}
	}
}
