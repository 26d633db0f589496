/*
 * Menu entry data: title, id, icon source and a target Type.
 */
using System;

namespace elvotor.Model
{
    public class MasterDetailPageMenuItem
    {
        public string Title { get; set; }
        public int Id { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
    }
}
