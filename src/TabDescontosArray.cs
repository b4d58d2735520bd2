namespace JalroMex
{
	/// <summary>
	/// Holds three public integer fields and nothing else.
	/// </summary>
	public class TabDescontosArray
    {
        public int zero;
        public int um;
        public int dois;
		public TabDescontosArray()
		{
		}
	}
}
