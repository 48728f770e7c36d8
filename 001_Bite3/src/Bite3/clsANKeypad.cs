/*
 * Turns a TextBox into a phone-style keypad field. In numeric mode a digit key inserts its digit
 * at the cursor and the period keys insert the configured decimal separator. In alpha mode,
 * repeated presses of one key cycle through that key's characters via clsANKey, with the pending
 * character kept just right of the cursor. A 1.5-second timer commits that character by moving the
 * cursor past it, and every KeyDown stops the timer first. KeyPress swallows typed characters so
 * only the KeyDown edits change the text, and Return and Right are passed out as events.
 */
using System;
using System.Windows.Forms;

namespace Bite3 
{
	#region clsANKey Class
	/// <summary>
	/// Holds the characters one keypad key cycles through and the index of the one returned last; a
	/// fresh instance is made whenever a different key starts a new character.
	/// </summary>
	internal class clsANKey
	{
		#region private vars

		private int		mintCurrentKey;
		private Keys	mNumKey;
		private char[]	marrKeys;

		#endregion

		#region Constructors

		/// <summary>
		/// Builds the cycle list for the key, with the digit itself at index 0 and the letters or
		/// symbols after it. Other keys are logged and left with a null list, which NextChar turns
		/// into a space.
		/// </summary>
		public clsANKey(Keys pNumKey)
		{
			mNumKey = pNumKey;
			mintCurrentKey = 0;
			// OemPeriod is checked before the switch, so both period keys end up with the same
			// symbol list.
			if(pNumKey == Keys.OemPeriod)
			{
				marrKeys = new char[] {'*', '.', ',', Convert.ToChar(937), 'm', Convert.ToChar(956), '#', '%', '(', ')', 
										  '-', '/', ':', '@', '!', '?', '$', '=', '<', '>', '\u0027'};
			}
			else
			{
				switch(mNumKey)
				{
					case Keys.D0 :
						marrKeys = new char[] {'0', ' ', '_'};
						break;
					case Keys.D1 :
						marrKeys = new char[] {'1', '(', ')'};
						break;
					case Keys.D2 :
						marrKeys = new char[] {'2', 'A', 'B', 'C'};
						break;
					case Keys.D3 :
						marrKeys = new char[] {'3', 'D', 'E', 'F'};
						break;
					case Keys.D4 :
						marrKeys = new char[] {'4', 'G', 'H', 'I'};
						break;
					case Keys.D5 :
						marrKeys = new char[] {'5', 'J', 'K', 'L'};
						break;
					case Keys.D6 :
						marrKeys = new char[] {'6', 'M', 'N', 'O'};
						break;
					case Keys.D7 :
						marrKeys = new char[] {'7', 'P', 'Q', 'R', 'S'};
						break;
					case Keys.D8 :
						marrKeys = new char[] {'8', 'T', 'U', 'V'};
						break;
					case Keys.D9 :
						marrKeys = new char[] {'9', 'W', 'X', 'Y', 'Z'};
						break;
					case Keys.Decimal :
						marrKeys = new char[] {'*', '.', ',', Convert.ToChar(937), 'm', Convert.ToChar(956), '#', '%', '(', ')', 
												  '-', '/', ':', '@', '!', '?', '$', '=', '<', '>', '\u0027'};
						break;

					default :
						utility.LogError("clsANKeypad.clsANKey.Ctor", "Unknown key: " + mNumKey.ToString());
						marrKeys = null;
						break;
				}
			}
		}

		public Keys NumKey
		{
			get {return mNumKey;}
		}
		/// <summary>
		/// Advances before reading, so the first read after construction returns index 1, not the
		/// digit. For D2 the reads give A, B, C, then wrap to 2, then A again.
		/// </summary>
		public char NextChar
		{
			get 
			{
				//Return the next character in sequence
				if(marrKeys != null)
				{
					if(mintCurrentKey < marrKeys.Length - 1)
						mintCurrentKey += 1;
					else
						mintCurrentKey = 0;

					return marrKeys[mintCurrentKey];
				}
				else
					return ' ';
			}
		}
		#endregion
	}
	#endregion

	public class clsANKeypad
	{
		#region private vars

		/// <summary>
		/// Public so callers can switch between digit and multi-tap entry after construction; it is
		/// read on each digit or period key.
		/// </summary>
		public bool		AlphaMode;
		/// <summary>
		/// True while a cycled character sits just right of the cursor waiting to be committed;
		/// other keys add one to the position to step past it.
		/// </summary>
		private bool	mblnCursorBack;
		private clsANKey mclsANKey;
		/// <summary>
		/// Commit timer, restarted on each alpha key and stopped at the start of every KeyDown.
		/// </summary>
		private Timer mtimExpire;
		/// <summary>
		/// Remembered so the timer tick knows which box to move the cursor in; it is set only by
		/// the digit branch, which is also the only place that starts the timer.
		/// </summary>
		private TextBox mtxtSender;
		#endregion

		//Event handler delegates and events
		public delegate void ReturnPressed(object sender);
		public event ReturnPressed EReturnPressed;
		public delegate void RightPressed(object sender);
		public event RightPressed ERightPressed;

		#region Constructors

		public clsANKeypad(bool pblnAlphaMode)
		{
			AlphaMode = pblnAlphaMode;
			mclsANKey = null;
			mblnCursorBack = false;

			mtimExpire = new Timer();
			mtimExpire.Tick += new EventHandler(mtimExpire_Tick);
			mtimExpire.Enabled = false;
			mtimExpire.Interval = 1500;
		}
		#endregion

		#region Public methods

		/// <summary>
		/// The handlers read the box from each event's sender rather than from a stored field.
		/// </summary>
		public void Setup(TextBox sender)
		{
			//assume valid sender
			try
			{
				sender.KeyDown += new KeyEventHandler(KeyDown);
				sender.KeyUp += new KeyEventHandler(KeyUp);				//we are using keyup for the left arrow
				sender.KeyPress+= new KeyPressEventHandler(KeyPress);
			}
			catch(Exception exc)
			{
				utility.LogError("clsANKeypad.Setup", exc.Message);
			}
		}
		#endregion

		#region Private methods

		private void KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				// Left is handled on KeyDown as a delete; on release the cursor is nudged one
				// place right.
				if(e.KeyCode == Keys.Left)
				{
					e.Handled = true;
					((TextBox)sender).SelectionStart += 1;

				}
				utility.gobjSystem.ResetActivityTimer();
			}
			catch(Exception exc)
			{
				e.Handled = false;
				utility.LogError("clsANKeypad.KeyUp", exc.Message);
			}
		}
		private void KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				// Stopping the timer first keeps the commit tick from firing between this key's
				// edits.
				mtimExpire.Enabled = false;
				utility.gobjSystem.ResetActivityTimer();

				if(e.KeyCode == Keys.Return)
				{
					e.Handled = true;
					mblnCursorBack = false;
					mclsANKey = null;
					//Raise the Return pressed event
					if(EReturnPressed != null)
						EReturnPressed(sender);
				}
				else if(e.KeyCode == Keys.Left)
				{
					e.Handled = true;
					int intSelectionStart = ((TextBox)sender).SelectionStart;
					// Deletes the character before the cursor, or the pending character when one
					// is waiting; at position 0 with nothing pending nothing is removed. Example:
					// text AB with the cursor parked at 1 before pending B gives 1+1-1 = 1, so B
					// is removed and the cursor stays at 1.
					if(intSelectionStart > 0 || mblnCursorBack)
					{
						if(mblnCursorBack)
							intSelectionStart += 1;

						((TextBox)sender).Text = ((TextBox)sender).Text.Remove(intSelectionStart - 1, 1);
						((TextBox)sender).SelectionStart = intSelectionStart - 1;
					}
	
					mblnCursorBack = false;
					mclsANKey = null;
				}
				else if(e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
				{
					//for Right go to next field
					if(e.KeyCode == Keys.Right)
						if(ERightPressed != null)
							ERightPressed(sender);

					// Steps past a pending character so it is committed before the arrow moves the
					// cursor; Handled stays false so the box still handles the arrow itself.
					if(mblnCursorBack)
						((TextBox)sender).SelectionStart += 1;

					mblnCursorBack = false;
					mclsANKey = null;
					e.Handled = false;
				}
				else if(e.KeyCode == Keys.OemPeriod || e.KeyCode == Keys.Decimal || 
					   (e.KeyValue >= 48 && e.KeyValue <= 57))		//48-57 are the digits
				{
					e.Handled = true;
					mtxtSender = (TextBox)sender;
					// In alpha mode this is the position of the pending character when the same
					// key is pressed again, so that character is replaced by the next one in its
					// cycle.
					int intSelectionStart = mtxtSender.SelectionStart;

					//First check to see if we are inserting a decimal
					if(e.KeyCode == Keys.OemPeriod || e.KeyCode == Keys.Decimal)
					{
						//if not numeric (special cases for things like phone numbers
						if(AlphaMode == false)
						{
							// The separator text is looked up in the shared info object under the
							// DecimalSeparator key.
							mtxtSender.Text = mtxtSender.Text.Insert(intSelectionStart, 
								(string)utility.gobjInfo.mcolDecimalItems[utility.gobjInfo.DecimalSeparator]);
							mtxtSender.SelectionStart = intSelectionStart + 1;						//move cursor
							return;//return immediately so we don't fall through to alpha logic
						}
					}
					//Check what we have...
					if(AlphaMode == false)
					{
						//Add the digit at the cursor
						mtxtSender.Text = mtxtSender.Text.Insert(intSelectionStart, (e.KeyValue - 48).ToString());
						mtxtSender.SelectionStart = intSelectionStart + 1;						//move cursor

						return;
					}
					//Else follow through the alpha logic
					if(mclsANKey != null && e.KeyCode == mclsANKey.NumKey)
					{
						//Cycle the chars
						mtxtSender.Text = mtxtSender.Text.Remove(intSelectionStart, 1).
							Insert(intSelectionStart, mclsANKey.NextChar.ToString());
					}
					else
					{	//Attch attribute to the back key press
						// A different key while a character is pending inserts after that
						// character, which commits it.
						if(mblnCursorBack)
							intSelectionStart += 1;

						// A new clsANKey restarts the cycle, so the first character shown is the
						// one after the digit.
						mclsANKey = new clsANKey(e.KeyCode);
						mtxtSender.Text = mtxtSender.Text.Insert(intSelectionStart, mclsANKey.NextChar.ToString());
					}

					//Set the cursor back one place independent of whether chars are cycling or added
					if(intSelectionStart > 0)
						mtxtSender.SelectionStart = intSelectionStart;
					else
						mtxtSender.SelectionStart = 0;

					//Set the cursor back on expire of the timer and add a rightmost char
					mblnCursorBack = true;
					// Enabling restarts the 1500 ms countdown from this key press.
					mtimExpire.Enabled = true;
				}
				else
					e.Handled = false;
			}
			catch(Exception exc)
			{
				utility.LogError("clsANKeypad.KeyDown", exc.Message);
				e.Handled = false;
				mblnCursorBack = false;
			}
		}

		private void KeyPress(object sender, KeyPressEventArgs e)
		{
			try
			{
				// Marking every KeyPress handled keeps the box from inserting the typed character
				// itself, so the KeyDown edits are the only ones.
				e.Handled = true;
			}
			catch(Exception exc)
			{
				e.Handled = false;
				utility.LogError("clsANKeypad.KeyPress: " + sender.ToString() + " " + e.KeyChar, exc.Message);
			}
		}

		private void mtimExpire_Tick(object sender, EventArgs e)
		{
			try
			{
				mblnCursorBack = false;
				mtimExpire.Enabled = false;				//use Enabled as a gate so you don't get multiple ticks

				mclsANKey = null;
				// Moves the cursor past the pending character to commit it, unless the cursor is
				// already at the end of the text.
				if(mtxtSender.SelectionStart < mtxtSender.Text.Length)
					mtxtSender.SelectionStart += 1;
			}
			catch(Exception exc)
			{
				utility.LogError("clsANKeypad.mtimExpire_Tick", exc.Message);
			}
		}
		#endregion
	}
	#region Utility struct for axStatusBar

	/// <summary>
	/// Pairs a severity byte with a message text.
	/// </summary>
	public struct stStatusMessages
	{
		public byte		Severity;
		public string	Message;
		public stStatusMessages(byte pintSeverity, string pstrMessage)
		{
			Severity = pintSeverity;
			Message = pstrMessage;
		}
	}	
	#endregion
}
