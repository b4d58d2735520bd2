namespace JalroMex
{
	/// <summary>
	/// One candidate promotion for VerTabDescontos: its days of validity (-1 when undated), its
	/// NumRegisto, and a second key that is always int.MaxValue.
	/// </summary>
	public class TabDescontosArray
    {
        public int dias;
        public int numRegisto;
        public int dois;
		public TabDescontosArray()
		{
		}
	}
}
