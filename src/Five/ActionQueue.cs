using System.Collections.Generic;

namespace Five
{
    public sealed class ActionQueue
    {
        public bool IsEmpty
        {
            get
            {
                return actions.Count == 0;
            }
        }
        
        private List<Action> actions;

        private Action currentAction;

        public ActionQueue()
        {
            actions = new List<Action>();
        }

        public void Update()
        {
            if (actions.Count > 0)
            {
                if (currentAction != actions[0])
                {
                    currentAction = actions[0];

                    if (currentAction.start != null)
                    {
                        currentAction.start();
                    }
                }
                else
                {
                    if (currentAction.completed())
                    {
                        actions.RemoveAt(0);
                        currentAction = null;
                    }
                    else if (currentAction.update != null)
                    {
                        currentAction.update();
                    }
                }
            }
        }

        public void Enqueue(Action action)
        {
            actions.Add(action);
        }

        public void Insert(int index, Action action)
        {
            actions.Insert(index, action);
        }

        public void Clear()
        {
            actions.Clear();
            currentAction = null; 
        }

        public class Action
        {
            public System.Action start;
            public System.Action update;
            public System.Func<bool> completed;
        }
    }
}
