// Stand-in for System.Windows.Interactivity, which no package registry here serves: only the
// members OblaDor calls (Interaction.GetBehaviors and an enumerable BehaviorCollection).
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    /// <summary>The behaviors attached to one object.</summary>
    public class BehaviorCollection : Collection<object>
    {
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        /// <summary>Gives the object's collection, creating an empty one on first use.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject i_Obj)
        {
            var behaviors = (BehaviorCollection)i_Obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                i_Obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
