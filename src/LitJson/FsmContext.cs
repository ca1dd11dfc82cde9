namespace LitJson {
	internal class FsmContext {
		public bool Return;
		public int NextState;
		public Lexer L;
		public int StateStack;
		
		/// <summary>
		/// Shared by all instances; starts null.
		/// </summary>
		internal static FsmContext CheckCallback;
		
		public FsmContext() {
		}
		/// <summary>
		/// True only while CheckCallback is unassigned.
		/// </summary>
		internal static bool RevertCallback() => CheckCallback == null;
		internal static FsmContext CalcField() => CheckCallback;
	} // FsmContext
} // LitJson
