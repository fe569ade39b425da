using UnityEngine;

namespace SRF.UI.Layout
{

    /// <summary>
    /// Interface that is required for anything that is operated
    /// upon by our VirtualView system (VirtualView monobehaviour, contract)
    /// </summary>
    public interface IVirtualView
    {
        /// <summary>
        /// Bind the specified data to us the view
        /// This setter should decide when to 'bind' data into place
        /// </summary>
        void SetDataContext(object data);
    }

}
