/*
 * Declares an empty request class whose constructor does nothing.
 */
namespace CloudService
{
  public class HttpWebRequest
  {
    public HttpWebRequest()
    {

    }
  }
}
