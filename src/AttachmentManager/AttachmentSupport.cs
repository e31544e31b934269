using System.Collections.Generic;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.AttachmentManager
{
    /// <summary>
    /// Reads who is attached to whom from the station's attachments.
    /// </summary>
    public static class AttachmentSupport
    {
        /// <summary>The mechanism that m is attached to, or null.</summary>
        public static Mechanism GetAttachedMechanism(Mechanism m)
        {
            foreach (Attachment a in GetAttachments(m))
            {
                if (a.AttachmentChild == m && a.AttachmentParent is Mechanism)
                    return (Mechanism)a.AttachmentParent;
            }
            return null;
        }

        /// <summary>The mechanisms attached to m; with recursive, their attached mechanisms too.</summary>
        public static List<Mechanism> GetAttachedChildren(Mechanism m, bool recursive)
        {
            List<Mechanism> result = new List<Mechanism>();
            AddChildren(m, recursive, result);
            return result;
        }

        private static void AddChildren(Mechanism m, bool recursive, List<Mechanism> result)
        {
            foreach (Attachment a in GetAttachments(m))
            {
                Mechanism child = a.AttachmentChild as Mechanism;
                if (a.AttachmentParent != m || child == null || child == m || result.Contains(child))
                    continue;
                result.Add(child);
                if (recursive)
                    AddChildren(child, true, result);
            }
        }

        private static IEnumerable<Attachment> GetAttachments(Mechanism m)
        {
            if (m == null)
                return new Attachment[0];
            Station station = m.ContainingProject as Station ?? Station.ActiveStation;
            return station != null ? (IEnumerable<Attachment>)station.Attachments : new Attachment[0];
        }
    }
}
