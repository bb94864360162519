// Stands in for XInputDotNetPure (XInput gamepads): no pad is connected, every state reads released and unconnected.
namespace XInputDotNetPure
{
	public enum PlayerIndex { One, Two, Three, Four }

	public enum ButtonState { Released, Pressed }

	public struct GamePadDPad { public ButtonState Up, Down, Left, Right; }

	public struct GamePadTriggers { public float Left, Right; }

	public struct GamePadState
	{
		public bool IsConnected;
		public GamePadDPad DPad;
		public GamePadTriggers Triggers;
	}

	public static class GamePad
	{
		public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }
		public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) { }
	}
}
