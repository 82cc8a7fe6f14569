// Stand-in for UnityEngine's Application, Debug, Time and Input: a settable save folder, language and editor/play mode, the log with its event,
// the clock that the frame loop advances, and the keys and typed text that the host sets for each frame.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public enum SystemLanguage
	{
		/// <summary>
		/// Fewer languages than Unity's enum, numbered from zero in this order, so their int values
		/// do not match Unity's.
		/// </summary>
		Chinese,
		Dutch,
		English,
		French,
		German,
		Italian,
		Japanese,
		Korean,
		Polish,
		Portuguese,
		Russian,
		Spanish,
		Unknown
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		/// <summary>
		/// Settable and null until set; Unity's is read-only and given by the platform.
		/// </summary>
		public static string persistentDataPath { get; set; }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; }

		// A player by default; the host or a test may play the editor out of play mode (edit mode).
		public static bool isEditor { get; set; }
		public static bool isPlaying { get; set; } = true;

		// The screenshot of a game without a renderer: a blank image file.
		public static void CaptureScreenshot(string filename, int superSize)
		{
			// superSize is ignored and the file is written at once; Unity writes it after the
			// frame is rendered.
			File.WriteAllBytes(filename, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
		}

		public static void Quit()
		{
			Engine.QuitRequested = true;
		}

		internal static void RaiseLog(string condition, string stack_trace, LogType type)
		{
			if (logMessageReceived != null)
			{
				logMessageReceived(condition, stack_trace, type);
			}
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Report(Text(message), "", LogType.Log);
		}

		public static void Log(object message, Object context)
		{
			Report(Text(message), "", LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Report(Text(message), "", LogType.Warning);
		}

		public static void LogWarning(object message, Object context)
		{
			Report(Text(message), "", LogType.Warning);
		}

		public static void LogError(object message)
		{
			Report(Text(message), "", LogType.Error);
		}

		public static void LogError(object message, Object context)
		{
			Report(Text(message), "", LogType.Error);
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		internal static void Report(string condition, string stack_trace, LogType type)
		{
			Console.WriteLine((type == LogType.Log ? "" : type + ": ") + condition + (type == LogType.Exception ? "\n" + stack_trace : ""));
			Application.RaiseLog(condition, stack_trace, type);
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;

		internal static void Advance(float delta_time)
		{
			frameCount++;
			unscaledDeltaTime = delta_time;
			unscaledTime += delta_time;
			// Real time moves by the frame's step rather than the wall clock, and deltaTime below
			// is not capped as Unity caps it by maximumDeltaTime.
			realtimeSinceStartup += delta_time;
			deltaTime = delta_time * timeScale;
			time += deltaTime;
		}

		internal static void ResetClock()
		{
			time = 0f;
			deltaTime = 0f;
			unscaledTime = 0f;
			unscaledDeltaTime = 0f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
		internal static string Typed = "";
		static HashSet<KeyCode> HeldThisFrame = new HashSet<KeyCode>();
		static HashSet<KeyCode> HeldLastFrame = new HashSet<KeyCode>();
		static string TypedThisFrame = "";

		public static string inputString
		{
			get { return TypedThisFrame; }
		}

		public static bool GetKey(KeyCode key)
		{
			return HeldThisFrame.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return HeldThisFrame.Contains(key) && !HeldLastFrame.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return !HeldThisFrame.Contains(key) && HeldLastFrame.Contains(key);
		}

		internal static void BeginFrame()
		{
			HeldLastFrame = HeldThisFrame;
			HeldThisFrame = new HashSet<KeyCode>(Held);
			TypedThisFrame = Typed;
			Typed = "";
		}

		internal static void EndFrame()
		{
			TypedThisFrame = "";
		}

		internal static void ResetKeys()
		{
			Held.Clear();
			HeldThisFrame.Clear();
			HeldLastFrame.Clear();
			Typed = "";
			TypedThisFrame = "";
		}
	}

	public enum KeyCode
	{
		/// <summary>
		/// Numbered in order from zero; Unity's KeyCode uses character codes (Backspace is 8), so
		/// int values differ.
		/// </summary>
		None,
		Backspace, Delete, Tab, Clear, Return, Pause, Escape, Space,
		Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Exclaim, DoubleQuote, Hash, Dollar, Ampersand, Quote, LeftParen, RightParen, Asterisk, Plus, Comma, Minus, Period, Slash,
		Colon, Semicolon, Less, Equals, Greater, Question, At, LeftBracket, Backslash, RightBracket, Caret, Underscore, BackQuote,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Numlock, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		LeftCommand, LeftApple, LeftWindows, RightCommand, RightApple, RightWindows, AltGr, Help, Print, SysReq, Break, Menu,
		Mouse0, Mouse1, Mouse2
	}
}
