/*
 * Sends synthetic keystrokes through the Win32 SendInput call. Press and Release each send one
 * key-down or key-up event for a WPF Key, and Type(Key) sends both in order. Type(string) maps
 * each character to a virtual key and wraps it in Left Shift when the keyboard layout needs Shift.
 * Reset sends a key-up for every key that WPF currently reports as down.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Windows.Input;

namespace Ride.util{
	public static class Keyboard{
		private const int INPUT_KEYBOARD = 1;
		private const int KEYEVENTF_EXTENDEDKEY = 0x0001;
		private const int KEYEVENTF_KEYUP = 0x0002;
		private const int KEYEVENTF_SCANCODE = 0x0008;

		public static void Press(Key key){
			SendKeyboardInput(key, true);
		}

		public static void Release(Key key){
			SendKeyboardInput(key, false);
		}

		/// <summary>
		/// 释放所有处于按下状态的按键
		/// </summary>
		public static void Reset(){
			foreach (Key key in Enum.GetValues(typeof(Key))){
				// Key.None is skipped. Every other enum value is checked against WPF's current key
				// state and is released only if its Down bit is set.
				if (key != Key.None && (System.Windows.Input.Keyboard.GetKeyStates(key) & KeyStates.Down) > 0){
					Release(key);
				}
			}
		}

		public static void Type(Key key){
			Press(key);
			Release(key);
		}

		public static void Type(string text){
			foreach (var c in text){
				// VkKeyScan returns the virtual-key code in the low byte and the shift state in
				// the high byte, and bit 0x100 means Shift. On a US layout, 'A' returns 0x141,
				// which becomes Left Shift plus virtual key 0x41.
				int vk = NativeMethods.VkKeyScan(c);
				var needShift = (vk & 0x100) == 0x100;
				var key = KeyInterop.KeyFromVirtualKey(vk & 0xff);
				if (needShift){
					Type(key, new[]{ Key.LeftShift });
				}
				else{
					Type(key);
				}
			}
		}

		private static void Type(Key key, Key[] modifierKeys){
			foreach (var modifierKey in modifierKeys){
				Press(modifierKey);
			}

			Type(key);

			// Modifiers are released in the reverse of the order they were pressed.
			foreach (var modifierKey in modifierKeys.Reverse()){
				Release(modifierKey);
			}
		}

		[PermissionSet(SecurityAction.Assert, Name = "FullTrust")]
		private static void SendKeyboardInput(Key key, bool press){
			var permissionSet = new PermissionSet(PermissionState.Unrestricted);
			permissionSet.Demand();

			var input = new NativeMethods.INPUT();
			input.type = INPUT_KEYBOARD;
			input.union.keyboardInput.wVk = (short)KeyInterop.VirtualKeyFromKey(key);
			// MapVirtualKey with mode 0 converts the virtual key to its scan code. When it returns
			// 0, the event carries only the virtual key; otherwise KEYEVENTF_SCANCODE makes the
			// scan code the one that counts.
			input.union.keyboardInput.wScan = (short)NativeMethods.MapVirtualKey(input.union.keyboardInput.wVk, 0);

			var flags = 0;
			if (input.union.keyboardInput.wScan > 0){
				flags |= KEYEVENTF_SCANCODE;
			}

			if (!press){
				flags |= KEYEVENTF_KEYUP;
			}

			input.union.keyboardInput.dwFlags = flags;
			// Keys in ExtendedKeys need the extended flag so that arrows, navigation keys and
			// right-hand modifiers are not read as their keypad or left-hand twins.
			if (ExtendedKeys.Contains(key)){
				input.union.keyboardInput.dwFlags |= KEYEVENTF_EXTENDEDKEY;
			}

			input.union.keyboardInput.time = 0;
			input.union.keyboardInput.dwExtraInfo = new IntPtr(0);
			// SendInput returns how many events it inserted. Zero means none was inserted, and
			// this is raised as a Win32Exception carrying the last error.
			if (NativeMethods.SendInput(1, ref input, Marshal.SizeOf(input)) == 0){
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}

		private static readonly Key[] ExtendedKeys ={
			Key.RightAlt,
			Key.RightCtrl,
			Key.NumLock,
			Key.Insert,
			Key.Delete,
			Key.Home,
			Key.End,
			Key.Prior,
			Key.Next,
			Key.Up,
			Key.Down,
			Key.Left,
			Key.Right,
			Key.Apps,
			Key.RWin,
			Key.LWin
		};
	}
}
