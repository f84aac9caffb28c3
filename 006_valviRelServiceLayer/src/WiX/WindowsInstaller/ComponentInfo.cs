/*
 * Wraps one named component in an installer session and reads or changes its state through native
 * Windows Installer calls. Both state getters make the same MsiGetComponentState call and return a
 * different output, either the installed state or the requested action. Native errors become
 * InstallerException, and only an unknown-component error includes the component name. GetCost
 * steps through per-volume costs by index until the API reports no more data.
 */
using Microsoft.Deployment.WindowsInstaller;
using System.Collections.Generic;
using System.Text;

namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    public class ComponentInfo
    {
        private Session session;
        private string name;

        /// <summary>
        /// Internal, so only code in this assembly creates instances; the session handle is read
        /// again on every call instead of being cached.
        /// </summary>
        internal ComponentInfo(Session session, string name)
        {
            this.session = session;
            this.name = name;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public InstallState CurrentState
        {
            get
            {
                int installed;
                int action;
                // The action output is ignored here; RequestState returns it instead.
                uint err = RemotableNativeMethods.MsiGetComponentState((int)session.Handle, this.name, out installed, out action);
                switch (err)
                {
                    case (uint)ReturnCode.SUCCESS:
                        return (InstallState)installed;
                    case (uint)ReturnCode.UNKNOWN_COMPONENT:
                        throw InstallerException.ExceptionFromReturnCode(err, this.name);
                    default:
                        throw InstallerException.ExceptionFromReturnCode(err);
                }
            }
        }

        public InstallState RequestState
        {
            get
            {
                int installed;
                int action;
                uint err = RemotableNativeMethods.MsiGetComponentState((int)session.Handle, this.name, out installed, out action);
                switch (err)
                {
                    case (uint)ReturnCode.SUCCESS:
                        return (InstallState)action;
                    case (uint)ReturnCode.UNKNOWN_COMPONENT:
                        throw InstallerException.ExceptionFromReturnCode(err, this.name);
                    default:
                        throw InstallerException.ExceptionFromReturnCode(err);
                }
            }
            set
            {
                // Requests a state change by passing the enum's integer value; any non-success
                // code throws.
                uint err = RemotableNativeMethods.MsiSetComponentState((int)session.Handle, this.name, (int)value);
                if (err != (uint)ReturnCode.SUCCESS)
                {
                    if (err == (uint)ReturnCode.UNKNOWN_COMPONENT)
                    {
                        throw InstallerException.ExceptionFromReturnCode(err, this.name);
                    }
                    else
                    {
                        throw InstallerException.ExceptionFromReturnCode(err);
                    }
                }
            }
        }

        public IList<InstallCost> GetCost(InstallState installState)
        {
            IList<InstallCost> costs = new List<InstallCost>();
            // Starts with room for 20 characters and grows when a volume name does not fit.
            StringBuilder volume = new StringBuilder(20);
            uint index = 0;
            uint err;
            do
            {
                {
                    // size goes in as the buffer capacity and comes back as the length needed,
                    // without the terminating null, which is why it is incremented before resizing
                    // on MORE_DATA.
                    uint size = (uint)volume.Capacity;
                    int cost, temporaryCost;
                    err = RemotableNativeMethods.MsiEnumComponentCosts((int)session.Handle, this.name, index, (int)installState, volume, ref size, out cost, out temporaryCost);
                    if (err == (uint)ReturnCode.MORE_DATA)
                    {
                        volume.Capacity = (int)(++size);
                        err = RemotableNativeMethods.MsiEnumComponentCosts((int)session.Handle, this.name, index, (int)installState, volume, ref size, out cost, out temporaryCost);
                    }

                    // Any non-success code leaves the loop, including NO_MORE_DATA at the normal
                    // end; the check after the loop tells that normal end apart from a real error.
                    if (err != (uint)ReturnCode.SUCCESS)
                    {
                        break;
                    }

                    // Cost values are returned in 512-byte blocks so they are scaled back
                    // to actual byte count.
                    costs.Add(new InstallCost(volume.ToString(), cost * 512L, temporaryCost * 512L));
                    // The index moves forward only after a volume has been recorded.
                    ++index;
                }
            }
            while (true);

            // Example: with two volumes, indexes 0 and 1 succeed and index 2 returns NO_MORE_DATA,
            // so two entries come back. Any other code throws, and the costs gathered so far are
            // discarded.
            if (err != (uint)ReturnCode.NO_MORE_DATA)
            {
                throw InstallerException.ExceptionFromReturnCode(err);
            }

            return costs;
        }
    }
}
