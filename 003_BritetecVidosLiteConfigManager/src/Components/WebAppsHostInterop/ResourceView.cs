/*
 * Connects the application's resource views to the web apps host's resource view contract. The
 * constructor subscribes to selection changes on each non-null view except Preferences, keyed by
 * resource, and to resource index changes of the global main view; Dispose removes the selection
 * handlers. A selection builds a flat RootGroup of the selected cameras and raises
 * OnDeviceListChanged, while CurrentDeviceView turns the active forms view's tree into nested
 * Groups. Camera ids are hashed from the MAC address and video line, and group ids from the tree
 * path, so rebuilding the same tree gives the same ids.
 */
using DevComponents.AdvTree;
using Garnerex.DormeTra.ConfigManager.WebAppsHost;
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using IDevice = Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.IDevice;
using IResourceView = Britetec.VidosLite.ConfigManager.Controls.IResourceView;
using IGroup = Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.IGroup;

namespace Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop
{
    class ResourceView : Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.IResourceView, IDisposable
    {
        /// <summary>
        /// Equals compares id, group id, name, video line and the virtual flag; Device and
        /// IsSelected play no part.
        /// </summary>
        private sealed class Camera : ICamera, IEquatable<ICamera>
        {
            public Guid Id { get; } = new Guid("00000000-0000-0000-0000-000000000000");
            public Guid GroupId { get; } = new Guid("00000000-0000-0000-0000-000000000000");
            public string Name { get; }
            public int VideoLine { get; }
            public bool VirtualLine { get; }
            public IDevice Device { get; }
            public bool IsSelected { get; set; }

            public Camera(ISubDevice camera, Guid groupID, bool isSelected = false)
            {
                var macID = String.Format(camera.Device.MacAddress ?? "");
                var uniqueID = GuidTools.GuidStringFromStringHash(String.Format($"{macID}-{camera.ID}"));
                this.Id = new Guid(uniqueID);
                this.GroupId = groupID;
                this.Name = camera.Name;
                this.VideoLine = camera.ID;
                this.VirtualLine = camera.VirtualLine;
                this.Device = camera.Device;
                this.IsSelected = isSelected;
            }

            public bool Equals(ICamera other)
            {
                if (other is null)
                {
                    return false;
                }
                return this.Id == other.Id &&
                       this.GroupId == other.GroupId &&
                       this.Name == other.Name &&
                       this.VideoLine == other.VideoLine &&
                       this.VirtualLine == other.VirtualLine;
            }
        }
        /// <summary>
        /// Two groups are equal when id and name match and their child groups and cameras are equal
        /// element by element in the same order.
        /// </summary>
        private class Group : IGroup, IEquatable<IGroup>
        {
            public virtual Guid Id { get; protected set; }
            public virtual string Name { get; protected set; }

            public bool Equals(IGroup other)
            {
                if (other is null)
                {
                    return false;
                }

                return this.Id == other.Id &&
                       this.Name == other.Name &&
                       this.Groups.SequenceEqual(other.Groups) &&
                       this.Cameras.SequenceEqual(other.Cameras);
            }

            public virtual List<IGroup> Groups { get; } = new List<IGroup>();
            public List<ICamera> Cameras { get; } = new List<ICamera>();

            public Group(Guid id, string name)
            {
                this.Id = id;
                this.Name = name;
            }
        }

        /// <summary>
        /// Root of a selection: it has no subgroups, only cameras, and its id and name are empty.
        /// </summary>
        private sealed class RootGroup : Group
        {
            /// <summary>
            /// Overrides the base list with its own new empty list.
            /// </summary>
            public override List<IGroup> Groups { get; } = Enumerable.Empty<IGroup>().ToList();

            /// <summary>
            /// Declared with new rather than override, so this version runs only when the call is
            /// made through a RootGroup-typed reference.
            /// </summary>
            public new bool Equals(IGroup other)
            {
                if (other is null)
                {
                    return false;
                }

                return this.Id == other.Id &&
                       this.Name == other.Name &&
                       this.Groups.SequenceEqual(other.Groups) &&
                       this.Cameras.SequenceEqual(other.Cameras);
            }

            public RootGroup() : base(Guid.Empty, string.Empty) { }
        }

        /// <summary>
        /// One view per resource; Dictionary.Add throws if two passed views report the same
        /// resource.
        /// </summary>
        private readonly Dictionary<CM_Resource, IResourceView> m_resourceViews = new Dictionary<CM_Resource, IResourceView>();

        public ResourceView(params IResourceView[] resourceView)
        {
            // The "is object" test drops null entries before Resource is read.
            foreach (var resView in resourceView.Where(v => v is object && !(v.Resource == CM_Resource.Preferences)))
            {
                resView.selectedTargetChanged += this.OnSelectionStarted;
                m_resourceViews.Add(resView.Resource, resView);
            }

            GlobalState.Instance.MainViewResource.ResourceIndexChanged += OnMainViewResourceChanged;
        }

        /// <summary>
        /// The host is notified first, and the continuation runs afterwards with the same view.
        /// </summary>
        private void OnMainViewResourceChanged(IResourceView resourceView, Action<IResourceView> continueAction)
        {
            this.OnViewChanged?.Invoke();

            if(continueAction is not null)
            {
                continueAction(resourceView);
            }
        }


        public event Action<IGroup> OnDeviceListChanged;
        public event Action OnViewChanged;

        /// <summary>
        /// Only Resources.Devices.Camera instances are taken; each is marked selected and gets the
        /// root's empty group id, and every selection produces a fresh root.
        /// </summary>
        private void OnSelectionStarted(IIoTarget targets)
        {
            var root = new RootGroup();
            foreach (var cam in targets.Cameras)
            {
                if (cam is Resources.Devices.Camera)
                {
                    var camera = new Camera(cam, root.Id, true);
                    root.Cameras.Add(camera);
                }
            }
            OnDeviceListChanged?.Invoke(root);
        }

        /// <summary>
        /// Contains no await, so it completes synchronously. The first active view in dictionary
        /// order that is a forms view is used; the result is null when no view is active or none of
        /// the active ones is a forms view.
        /// </summary>
        public async Task<IGroup> CurrentDeviceView()
        {
            foreach (var view in this.m_resourceViews)
            {
                if (view.Value.ActiveView == true)
                {
                    if (view.Value is IFormsResourceView formsView)
                    {
                        var root = new Group(Guid.Empty, string.Empty);
                        // Nodes are read only inside the tree's ExecuteLocked call.
                        formsView.Tree.ExecuteLocked(() =>
                        {
                            this.FillNodes(formsView.Tree.Nodes, root);
                        });

                        return root;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Depth first: cameras of this group first, then each subgroup; a device that is already
        /// in the list is not added again.
        /// </summary>
        private void GetDevicesOfGroup(IGroup group, List<IDevice> devices)
        {
            foreach (var camera in group.Cameras)
            {
                if (!devices.Contains(camera.Device))
                {
                    devices.Add(camera.Device);
                }
            }

            foreach (var subGroup in group.Groups)
            {
                GetDevicesOfGroup(subGroup, devices);
            }
        }


        /// <summary>
        /// A node tagged with a device adds that device's cameras to the current group, and its
        /// child nodes are not walked. An untagged node with children becomes a child Group whose
        /// id is hashed from its full path; an untagged leaf adds nothing.
        /// </summary>
        private void FillNodes(NodeCollection nodes, Group group)
        {
            foreach (Node node in nodes)
            {
                if (node.Tag is Resources.Devices.IDevice device)
                {
                    // Cameras are created on demand for devices that have none yet, so a fresh
                    // device still shows its lines.
                    if (device.Camera.Count == 0)
                    {
                        device.CreateCameras();
                    }

                    foreach(var cam in device.Camera.Values)
                    {
                        if(cam is not null)
                        {
                            ISubDevice camAsISubDevice = cam;
                            var camera = new Camera(camAsISubDevice, group.Id);
                            group.Cameras.Add(camera);
                        }
                    }
                }
                else
                {
                    if (node.HasChildNodes)
                    {
                        var child = new Group(GuidTools.GuidFromStringHash(node.FullPath), node.Text);
                        group.Groups.Add(child);
                        FillNodes(node.Nodes, child);
                    }
                }
            }
        }

        /// <summary>
        /// Only the selection handlers are detached here.
        /// </summary>
        public void Dispose()
        {
            foreach(var res in this.m_resourceViews.Values)
            {
                res.selectedTargetChanged -= this.OnSelectionStarted;
            }
        }
    }
}
