/*
 * Turns a TextBox into an up/down selector over a list of strings. Setup hooks the box's KeyDown
 * event and shows the chosen item, the Up and Down keys step through the list, and GetValue and
 * GetText report the current choice. The list is cloned, so the caller's later changes have no
 * effect until Update is called. Draw paints the spinner outline beside the box on a Graphics
 * object the caller supplies.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace Dalleno.CE.BITE3
{
	public class clsDomainCtrl
	{
		#region Variables
		private ArrayList mcolItems;
		/// <summary>
		/// Index of the shown item; -1 when the list is empty or null. A negative iVal passed to
		/// Setup is kept as given and also means nothing is shown.
		/// </summary>
		private int miVal;
		#endregion

		#region Constructor
		public clsDomainCtrl()
		{
			this.mcolItems = null;
			this.miVal = -1;
		}
		#endregion

		#region Setup
		public void Setup(System.Windows.Forms.TextBox sender, int iVal, ArrayList colItems)
		{
			(sender).KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown);

			// Each Setup call adds another KeyDown handler, so Setup belongs once per TextBox,
			// with Update for later list changes. An index past the end is clamped: iVal 5 with 3
			// items selects index 2.
			this.mcolItems = null;
			if (colItems != null) this.mcolItems = (ArrayList)colItems.Clone();

			if (this.mcolItems != null && this.mcolItems.Count > 0)
			{
				this.miVal = iVal;
				if (this.miVal >= this.mcolItems.Count)
					this.miVal = this.mcolItems.Count - 1;
			}
			else this.miVal = -1;

			if (this.miVal > -1)
				sender.Text = (string)(this.mcolItems[this.miVal]);
			else
				sender.Text = "";
		}
		#endregion

		#region Update
		public void Update(System.Windows.Forms.TextBox sender, ArrayList colItems)
		{
			this.mcolItems = null;
			if (colItems != null) this.mcolItems = (ArrayList)colItems.Clone();
			// Update always selects the first item, index 0, or -1 if the list is empty.
			this.miVal = -1;
			if (this.mcolItems != null && this.mcolItems.Count > 0)
				this.miVal = 0;
			if (this.miVal > -1)
				sender.Text = (string)(this.mcolItems[this.miVal]);
			else
				sender.Text = "";
		}
		#endregion

		#region GetValue
		public int GetValue()
		{
			return this.miVal;
		}
		#endregion

		#region GetText
		public String GetText()
		{
			string strVal = "";
			if (this.miVal > -1)
				strVal = (string)(this.mcolItems[this.miVal]);
			return strVal;
		}
		#endregion

		#region KeyDown
		private void KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// Up moves to the next higher index and Down to the next lower one, each stopping
				// at the ends: with 3 items, Up at index 2 stays at 2. Nothing happens while no
				// item is selected.
				if (this.miVal > -1)
					if (e.KeyCode == Keys.Up)
					{
						this. miVal++;
						if (this.miVal >= this.mcolItems.Count) this. miVal = this.mcolItems.Count -1;
						( (System.Windows.Forms.TextBox)sender).Text = (string)(this.mcolItems[this.miVal]);
					}
					else if (e.KeyCode == Keys.Down)
					{
						this. miVal--;
						if (this.miVal < 0) this.miVal = 0;
						( (System.Windows.Forms.TextBox)sender).Text = (string)(this.mcolItems[this.miVal]);
					}
			}
			catch(Exception ex)
			{
				utility.LogError("clsDomainCtrl.KeyDown", ex.Message);
			}

			  
		}
		#endregion

		#region Draw
		/// <summary>
		/// Draws a box 15 by 21 pixels against the right edge of the text box, split at 11 pixels,
		/// with a three-row triangle in each half.
		/// </summary>
		public static void Draw(System.Windows.Forms.TextBox txtBox, System.Drawing.Graphics gGraphics, System.Drawing.Pen pPen)
		{
			int myBoxX = txtBox.Location.X + txtBox.Size.Width;
			int myBoxY = txtBox.Location.Y;

			gGraphics.DrawLine(pPen, myBoxX, myBoxY, myBoxX + 15, myBoxY);
			gGraphics.DrawLine(pPen, myBoxX + 15, myBoxY, myBoxX + 15, myBoxY + 21);
			gGraphics.DrawLine(pPen, myBoxX + 15, myBoxY + 21, myBoxX, myBoxY + 21);
			gGraphics.DrawLine(pPen, myBoxX, myBoxY + 21, myBoxX, myBoxY);

			// Divider
			gGraphics.DrawLine(pPen, myBoxX, myBoxY + 11, myBoxX + 15, myBoxY + 11);

			// Up Arrow
			gGraphics.DrawLine(pPen, myBoxX + 7, myBoxY + 6, myBoxX + 8, myBoxY + 6);
			gGraphics.DrawLine(pPen, myBoxX + 6, myBoxY + 7, myBoxX + 9 , myBoxY + 7);
			gGraphics.DrawLine(pPen, myBoxX + 5, myBoxY + 8, myBoxX + 10, myBoxY + 8);
			
			// Down Arrow
			gGraphics.DrawLine(pPen, myBoxX + 5, myBoxY + 14, myBoxX + 10 , myBoxY + 14);
			gGraphics.DrawLine(pPen, myBoxX + 6, myBoxY + 15, myBoxX + 9, myBoxY + 15);
			gGraphics.DrawLine(pPen, myBoxX + 7, myBoxY + 16, myBoxX + 8 , myBoxY + 16);
		}
		#endregion
	}
}
