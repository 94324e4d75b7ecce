using Unity;
using System.Web;

namespace aqua.Utils.Unity.ContainerAccessor
{
    /// <summary>
    /// <para>Can acces a container stored in a HttpContext</para>
    /// </summary>
    public class HttpContextContainerAccessor : IContainerAccessor
    {
        #region IContainerAccessor Members

        /// <summary>
        /// Only works inside an ASP.NET request, because HttpContext.Current is null elsewhere;
        /// yields null if the application slot is empty or holds something that is not a container.
        /// </summary>
        public IUnityContainer Container
        {
            get { return HttpContext.Current.Application["UnityContainer"] as IUnityContainer; }
        }

        #endregion
    }
}
