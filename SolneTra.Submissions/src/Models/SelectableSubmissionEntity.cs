/*
 * Wraps a SubmissionEntity with a tick state for a list. Each real change of the tick runs the
 * supplied callback, which lets the owner recount its ticked items.
 */
using System;
using SolneTra.Domain.Models;

namespace SolneTra.Submissions.Models
{
    public class SelectableSubmissionEntity
    {
        public SelectableSubmissionEntity(SubmissionEntity model, Action refreshView)
        {
            this.refreshView = refreshView;
            this.Model = model;
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Setting the same value again does nothing, so the callback runs only on a real
                // change. A null callback is skipped.
                if (isSelected != value)
                {
                    isSelected = value;
                    this.refreshView?.Invoke();
                }
            }
        }

        public SubmissionEntity Model { get; private set; }

        private bool isSelected;
        private readonly Action refreshView;
    }
}
