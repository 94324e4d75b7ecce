using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// A set of permissions (of a role or a license profile). Enumerates its permissions in
    /// ascending order; stored as the comma-separated numbers (<see cref="ToString"/>/<see cref="Parse"/>).
    /// </summary>
    [Serializable]
    public class Permissions : IEnumerable<Permission>
    {
        private readonly SortedSet<Permission> _Permissions;

        public Permissions()
        {
            _Permissions = new SortedSet<Permission>();
        }

        public Permissions(IEnumerable<Permission> _permissions)
        {
            _Permissions = new SortedSet<Permission>(_permissions ?? Enumerable.Empty<Permission>());
        }

        public bool HasPermission(Permission _permission)
        {
            return _Permissions.Contains(_permission);
        }

        public bool IsEmpty()
        {
            return _Permissions.Count == 0;
        }

        /// <summary>
        /// The permissions of this set that <paramref name="_other"/> lacks.
        /// </summary>
        public Permissions Substract(Permissions _other)
        {
            return new Permissions(_Permissions.Where(p => _other == null || !_other.HasPermission(p)));
        }

        /// <summary>
        /// The numbers of the permissions, ascending, separated by commas.
        /// </summary>
        public override string ToString()
        {
            return string.Join(",", _Permissions.Select(p => ((int)p).ToString()));
        }

        /// <summary>
        /// Reads what <see cref="ToString"/> writes; null or empty gives an empty set.
        /// </summary>
        public static Permissions Parse(string _value)
        {
            if (string.IsNullOrWhiteSpace(_value))
            {
                return new Permissions();
            }
            return new Permissions(_value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => (Permission)int.Parse(v.Trim())));
        }

        public IEnumerator<Permission> GetEnumerator()
        {
            return _Permissions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
