/*
 * Turns a text box's digit and period keys into a phone-style multi-tap keypad. Setup hooks a text
 * box's key events, and KeyPress swallows every typed character, so all text changes come from
 * KeyDown. In alpha mode, each press of a key inserts or replaces one pending character and leaves
 * the caret just before it. That pending state lives in mclsANKey and mblnCursorBack. It ends when
 * the same key stops being pressed: another key, Return, an arrow, backspace (Left) or the expiry
 * timer clears it and moves the caret past the character. In numeric mode, digits and the
 * separator are inserted directly.
 */
namespace Dalleno.CE.BITE3

{

	/// <summary>
	/// Holds the character cycle for one physical key and the position reached in it.
	/// </summary>
	internal class clsANKey
	{

		/// <summary>
		/// Index of the last character handed out. It starts at 0, and NextChar advances before
		/// reading, so the first press yields index 1 rather than the digit.
		/// </summary>
		private int mintCurrentKey;
		private System.Windows.Forms.Keys mNumKey;
		private char[] marrKeys;

		public clsANKey(System.Windows.Forms.Keys pNumKey)
		{

			mNumKey = pNumKey;
			mintCurrentKey = 0;
			//Special case for the decimal period key
			if (pNumKey == System.Windows.Forms.Keys.OemPeriod) {
				// The first press gives '.', because index 0 is only reached after wrapping.
				marrKeys = (new char[] {
					'*',
					'.',
					',',
					System.Convert.ToChar(937),
					'm',
					System.Convert.ToChar(956),
					'#',
					'%',
					'(',
					')',
					'-',
					'/',
					':',
					'@',
					'!',
					'?',
					'$',
					'=',
					'<',
					'>',
					System.Convert.ToChar(39)
				});
			} else {
				//This section fills in alpha keys with their corresponding integer first
				//For example, hitting the key 2 repeatedly will cycle back to the
				//number, this should improve user usability
				switch (mNumKey) {
					case System.Windows.Forms.Keys.D0:
						marrKeys = (new char[] {
							'0',
							' ',
							'_'
						});
						break;
					case System.Windows.Forms.Keys.D1:
						marrKeys = (new char[] {
							'1',
							'(',
							')'
						});
						break;
					case System.Windows.Forms.Keys.D2:
						marrKeys = (new char[] {
							'2',
							'A',
							'B',
							'C'
						});
						break;
					case System.Windows.Forms.Keys.D3:
						marrKeys = (new char[] {
							'3',
							'D',
							'E',
							'F'
						});
						break;
					case System.Windows.Forms.Keys.D4:
						marrKeys = (new char[] {
							'4',
							'G',
							'H',
							'I'
						});
						break;
					case System.Windows.Forms.Keys.D5:
						marrKeys = (new char[] {
							'5',
							'J',
							'K',
							'L'
						});
						break;
					case System.Windows.Forms.Keys.D6:
						marrKeys = (new char[] {
							'6',
							'M',
							'N',
							'O'
						});
						break;
					case System.Windows.Forms.Keys.D7:
						marrKeys = (new char[] {
							'7',
							'P',
							'Q',
							'R',
							'S'
						});
						break;
					case System.Windows.Forms.Keys.D8:
						marrKeys = (new char[] {
							'8',
							'T',
							'U',
							'V'
						});
						break;
					case System.Windows.Forms.Keys.D9:
						marrKeys = (new char[] {
							'9',
							'W',
							'X',
							'Y',
							'Z'
						});
						break;
					case System.Windows.Forms.Keys.Decimal:
						//Numpad decimal key
						marrKeys = (new char[] {
							'*',
							'.',
							',',
							System.Convert.ToChar(937),
							'm',
							System.Convert.ToChar(956),
							'#',
							'%',
							'(',
							')',
							'-',
							'/',
							':',
							'@',
							'!',
							'?',
							'$',
							'=',
							'<',
							'>',
							System.Convert.ToChar(39)
						});
						break;
					// KeyDown only builds this class for D0-D9, OemPeriod and Decimal, so this
					// branch is not reached from that caller. A null array makes NextChar return a
					// space.
					default:
						// Should NEVER happen, if it does then log an error
						utility.LogError("clsANKeypad.clsANKey.Ctor", "Unknown key: " + mNumKey.ToString());
						marrKeys = null;
						break;
				}
			}
		}

		public System.Windows.Forms.Keys NumKey {
			get { return mNumKey; }
		}
		/// <summary>
		/// Advances, then reads, wrapping to 0 after the last entry. For D2 ('2','A','B','C'),
		/// successive calls give A, B, C, 2, A.
		/// </summary>
		public char NextChar {
			get {
				if ((marrKeys != null)) {
					if (mintCurrentKey < marrKeys.Length - 1) {
						mintCurrentKey += 1;
					} else {
						mintCurrentKey = 0;
					}
					return marrKeys[mintCurrentKey];
				} else {
					return ' ';
				}
			}
		}

	}

	/// <summary>
	/// Attaches multi-tap entry to text boxes and raises events for Return and Right so the owner
	/// can move between fields.
	/// </summary>
	public class clsANKeypad
	{

		public delegate void ReturnPressed(object sender);
		public delegate void RightPressed(object sender);
		/// <summary>
		/// Read on every key press, so changing it takes effect on the next key.
		/// </summary>
		public bool AlphaMode;
		/// <summary>
		/// True while a pending character sits just after the caret. Code that moves on must first
		/// step the caret past it.
		/// </summary>
		private bool mblnCursorBack;
		private clsANKey mclsANKey;
		private System.Windows.Forms.Timer mtimExpire;
		/// <summary>
		/// The box that last received a digit key. The timer tick works on it.
		/// </summary>
		private System.Windows.Forms.TextBox mtxtSender;
		public event ReturnPressed EReturnPressed;
		public event RightPressed ERightPressed;

		public clsANKeypad(bool pblnAlphaMode)
		{
			AlphaMode = pblnAlphaMode;
			mclsANKey = null;
			mblnCursorBack = false;
			mtimExpire = new System.Windows.Forms.Timer();
			mtimExpire.Tick += new System.EventHandler(mtimExpire_Tick);
			mtimExpire.Enabled = false;
			//This is the time that users have to hit a different key before the keypad advances
			mtimExpire.Interval = 1500;
		}

		/// <summary>
		/// Can be called for several boxes, which then share this instance's pending state and
		/// timer.
		/// </summary>
		public void Setup(System.Windows.Forms.TextBox sender)
		{

			try {
				sender.KeyDown += new System.Windows.Forms.KeyEventHandler(KeyDown);
				sender.KeyUp += new System.Windows.Forms.KeyEventHandler(KeyUp);
				sender.KeyPress += new System.Windows.Forms.KeyPressEventHandler(KeyPress);
			} catch (System.Exception e) {
				utility.LogError("clsANKeypad.Setup", e.Message);
			}

		}

		/// <summary>
		/// Runs after KeyDown has already handled the same Left press as a backspace, and adds one
		/// to the caret position on release.
		/// </summary>
		private void KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{

			try {
				if (e.KeyCode == System.Windows.Forms.Keys.Left) {
					e.Handled = true;
					System.Windows.Forms.TextBox oSender = (System.Windows.Forms.TextBox) sender;
					oSender.SelectionStart += 1;
				}

				utility.gobjSystem.ResetActivityTimer();
			} catch (System.Exception ex) {
				e.Handled = false;
				utility.LogError("clsANKeypad.KeyUp", ex.Message);
			}

		}

		private void KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{

			try {
				// Stopped first so the tick cannot commit the pending character while this key is
				// being processed. The alpha branch restarts it.
				mtimExpire.Enabled = false;
				utility.gobjSystem.ResetActivityTimer();
				//Return key pressed, advance to the next field
				if (e.KeyCode == System.Windows.Forms.Keys.Return) {
					e.Handled = true;
					//STOP!! The next few lines are important and must not be removed!
					mblnCursorBack = false;
					mclsANKey = null;
					//Now call the sender's function that wanted to know about this event
					if ((EReturnPressed != null))
						EReturnPressed(sender);
				//Backspace key pressed
				} else if (e.KeyCode == System.Windows.Forms.Keys.Left) {
					e.Handled = true;
					// With "AB|" and nothing pending, the start is 2, so index 1 is removed,
					// giving "A|". With a pending 'C' in "AB|C", the start becomes 3, so the
					// pending 'C' itself is removed.
					int intSelectionStart = ((System.Windows.Forms.TextBox) sender).SelectionStart;
					// At position 0 with no pending character there is nothing to delete, so the
					// text is left unchanged.
					if (intSelectionStart > 0 || mblnCursorBack) {
						if (mblnCursorBack == true)
							intSelectionStart += 1;
						((System.Windows.Forms.TextBox) sender).Text = ((System.Windows.Forms.TextBox) sender).Text.Remove(intSelectionStart - 1, 1);
						((System.Windows.Forms.TextBox) sender).SelectionStart = intSelectionStart - 1;
					}
					//Force their user input behavior since AlphaKeyPad doesn't expect this backspace placeholder character
					mblnCursorBack = false;
					mclsANKey = null;
				//Arrow keys pressed
				} else if (e.KeyCode == System.Windows.Forms.Keys.Right | e.KeyCode == System.Windows.Forms.Keys.Up | e.KeyCode == System.Windows.Forms.Keys.Down) {
					//Right
					if (e.KeyCode == System.Windows.Forms.Keys.Right) {
						//Now call the sender's function that wanted to know about this event
						if ((ERightPressed != null))
							ERightPressed(sender);
					}
					// Steps over the pending character before the box applies the arrow, which it
					// does because Handled stays false.
					if (mblnCursorBack == true)
						((System.Windows.Forms.TextBox) sender).SelectionStart += 1;
					mblnCursorBack = false;
					mclsANKey = null;
					e.Handled = false;
				} else if (e.KeyCode == System.Windows.Forms.Keys.OemPeriod | e.KeyCode == System.Windows.Forms.Keys.Decimal | (e.KeyCode >= System.Windows.Forms.Keys.D0 & e.KeyCode <= System.Windows.Forms.Keys.D9)) {
					e.Handled = true;
					mtxtSender = (System.Windows.Forms.TextBox) sender;
					int intSelectionStart = mtxtSender.SelectionStart;

					if ((e.KeyCode == System.Windows.Forms.Keys.OemPeriod | e.KeyCode == System.Windows.Forms.Keys.Decimal) & !AlphaMode) {
						// Inserts the entry of mcolDecimalItems selected by DecimalSeparator as
						// the separator text.
						mtxtSender.Text = mtxtSender.Text.Insert(intSelectionStart, (string)utility.gobjInfo.mcolDecimalItems[utility.gobjInfo.DecimalSeparator]);
						mtxtSender.SelectionStart = intSelectionStart + 1;
					} else if (!AlphaMode) {
						// The Keys values D0-D9 are 48-57, so D7 (55) inserts "7".
						mtxtSender.Text = mtxtSender.Text.Insert(intSelectionStart, (e.KeyValue - 48).ToString());
						mtxtSender.SelectionStart = intSelectionStart + 1;
					} else {
						//Get the next character
						if (mclsANKey != null && e.KeyCode == mclsANKey.NumKey) {
							mtxtSender.Text = mtxtSender.Text.Remove(intSelectionStart, 1).Insert(intSelectionStart, mclsANKey.NextChar.ToString());
						} else {
							// A different key while a character is pending: inserting one place
							// further keeps that character and starts a new cycle after it.
							if (mblnCursorBack == true)
								intSelectionStart += 1;
							mclsANKey = new clsANKey(e.KeyCode);
							mtxtSender.Text = mtxtSender.Text.Insert(intSelectionStart, mclsANKey.NextChar.ToString());
						}
						//SENDKEYS part that was removed moves the cursor back by 1 position
						if (intSelectionStart > 0)
							mtxtSender.SelectionStart = intSelectionStart;
						else
							mtxtSender.SelectionStart = 0;
						mblnCursorBack = true;
						//Start cursor back count down timer
						mtimExpire.Enabled = true;
					}
				} else {
					e.Handled = false;
				}
			} catch (System.Exception ex) {
				utility.LogError("clsANKeypad.KeyDown", ex.Message);
				e.Handled = false;
				mblnCursorBack = false;
			}

		}

		private void KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{

			try {
				// Suppresses every typed character so the box never inserts text of its own.
				e.Handled = true;
			} catch (System.Exception ex) {
				e.Handled = false;
				utility.LogError("clsANKeypad.KeyPress: " + sender.ToString() + " " + e.KeyChar, ex.Message);
			}

		}

		/// <summary>
		/// No different key arrived in time. The tick commits the pending character by clearing the
		/// cycle and moving the caret past it, but never beyond the end of the text.
		/// </summary>
		private void mtimExpire_Tick(object sender, System.EventArgs e)
		{

			try {
				mblnCursorBack = false;
				mtimExpire.Enabled = false;
				mclsANKey = null;
				if (mtxtSender.SelectionStart < mtxtSender.Text.Length)
					mtxtSender.SelectionStart += 1;
			} catch (System.Exception ex) {
				utility.LogError("clsANKeypad.mtimExpire_Tick", ex.Message);
			}

		}

	}

}
