using Newtonsoft.Json.Linq;

namespace SelreRa
{

  public class SelreRaResult
  {
    private const string Data = "data";

    /// <summary>
    /// Starts as an object whose "data" property holds an empty array, so Set can assign
    /// JObject["data"] on a fresh instance without a prior SetData call.
    /// </summary>
    public JObject JObject = new JObject(new JProperty(Data, new object[0]));
    public SelreRaResult()
    {
      ResultType = ResultType.Success;
    }

    public SelreRaResult(ResultType res, string mess, string data)
    {
      Set(res, mess, data);
    }

    public SelreRaResult(ResultType res, string mess, JToken data)
    {
      Set(res, mess, data);
    }

    public ResultType ResultType { get; set; }

    public string Message { get; set; }

    public JObject JsonVerify { get; set; }

    public void SetData(string data)
    {
      JObject = new JObject(new JProperty(Data, data));
    }

    public void SetData(JToken data)
    {
      JObject = new JObject(new JProperty(Data, data));
    }

    /// <summary>
    /// Replaces the payload object wholesale; later Set calls write "data" into this object.
    /// </summary>
    public void SetJObject(JObject jObject)
    {
      JObject = jObject;
    }

    public void Set(ResultType res, string mess, string data)
    {
      ResultType = res;
      Message = mess;
      // The indexer adds or overwrites the "data" property, keeping any other properties of
      // JObject.
      JObject[Data] = data;
    }

    public void Set(ResultType res, string mess, JToken data)
    {
      ResultType = res;
      Message = mess;
      JObject[Data] = data;
    }
  }
}
