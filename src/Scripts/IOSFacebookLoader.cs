using UnityEngine;

namespace Facebook
{
  public class IOSFacebookLoader : CompiledFacebookLoader
  {
    protected override IFacebook fb
    {
      get
      {
        return Facebook.FBComponentFactory.GetComponent<IOSFacebook>(Facebook.IfNotExist.AddNew);
      }
    }

  }
}
