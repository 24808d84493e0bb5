/*
 * Contract for turning a key and a string, bool, int or long value into one key-value string, with
 * a string variant that skips encoding.
 */
namespace DogaRec.Common
{
	public interface IKeyValuePairBuilder
	{
		string BuildKeyValuePair(string key, string value);
		string BuildKeyValuePairNoEncode(string key, string value);
        string BuildKeyValuePair(string key, bool value);
        string BuildKeyValuePair(string key, int value);
        string BuildKeyValuePair(string key, long value);
	}
}
