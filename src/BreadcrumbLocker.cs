using System;

namespace DevExpress.Xpf.Controls.Internal {
    public class BreadcrumbLockerAction {
        public Action Action { get; }
        public int Weight { get; }
        public BreadcrumbLockerAction(Action action, int weight) {
            Action = action;
            Weight = weight;
        }
    }
    /// <summary>
    /// Locks nest. While locked, only the heaviest action asked for is kept, and the outermost
    /// Unlock runs it once.
    /// </summary>
    public class BreadcrumbLocker {
        int lockCount;
        BreadcrumbLockerAction postponedAction;
        public void Lock() {
            lockCount++;
        }
        public void Unlock() {
            if(--lockCount > 0)
                return;
            var action = postponedAction;
            postponedAction = null;
            action?.Action();
        }
        public void DoOrPostpone(BreadcrumbLockerAction action) {
            if(lockCount == 0)
                action.Action();
            else if(postponedAction == null || action.Weight > postponedAction.Weight)
                postponedAction = action;
        }
    }
}
