/*
 * Holds the server reply to a change-set verification: the confirmed change id, a result code and
 * diagnostic text. GetHashMessage joins these fields with commas in a fixed order.
 */
using StringBuilder = System.Text.StringBuilder;

public class PersistedDataVerifyResponse : ValidatingMessage
{
    public string _guid;
    public string _deviceId;
    public string _verifedPd;
    public string _serverPd;
    public ulong  _changeId;
    public int    _result;
    public string _clientError;
    public string _nonStrictError;
    public bool   _doDumpException;
    public GenericKeyValueCollection _additionalInfo;
    
    public PersistedDataVerifyResponse()
    {
        // Starts at -5, which the manager treats as a retry, so a result left at the default makes
        // it resend the set.
        _result = -5;
    }
    
    public override string ToString()
    {
        return string.Format("result({0}) error({1})", _result, _clientError);
    }
    
    public static StringBuilder sb = new StringBuilder();
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(_guid);
        sb.Append(",");
        sb.Append(_deviceId);
        sb.Append(",");
        sb.Append(_verifedPd);
        sb.Append(",");
        sb.Append(_serverPd); 
        sb.Append(",");
        sb.Append(_changeId);
        sb.Append(",");
        sb.Append(_result);
        sb.Append(",");
        sb.Append(_clientError);
        sb.Append(",");
        sb.Append(_nonStrictError); 
        sb.Append(",");
        sb.AppendSpecial(_additionalInfo);
        return sb.ToString();
    }
}
