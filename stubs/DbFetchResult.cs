// Stand-in for the maker's query result: whether the query ran, and the database's error when it did not.
namespace Cisco.Unity.Connection
{
	public class DbFetchResult
	{
		private readonly string _errorText;

		internal DbFetchResult(string pErrorText)
		{
			_errorText = pErrorText;
		}

		public bool Successful { get { return _errorText == null; } }

		public override string ToString()
		{
			return Successful ? "Successful" : "Failed:" + _errorText;
		}
	}
}
