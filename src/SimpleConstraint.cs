namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// A link between two activities of a SimpleGanttModel.
    /// </summary>
    public class SimpleConstraint : GanttData
    {
        private SimpleActivity _fromActivity;
        private SimpleActivity _toActivity;
        private ConstraintType _type = ConstraintType.EndToStart;

        /// <summary>
        /// The predecessor; the constraint is in its FromConstraints.
        /// </summary>
        public SimpleActivity FromActivity
        {
            get { return _fromActivity; }
            set { SetLinkEnd(ref _fromActivity, value, a => a._fromConstraints, "FromActivity"); }
        }

        /// <summary>
        /// The successor; the constraint is in its ToConstraints.
        /// </summary>
        public SimpleActivity ToActivity
        {
            get { return _toActivity; }
            set { SetLinkEnd(ref _toActivity, value, a => a._toConstraints, "ToActivity"); }
        }

        public ConstraintType Type
        {
            get { return _type; }
            set { SetValue(ref _type, value, "Type"); }
        }
    }
}
