/*
 * Wraps a SubmissionEntity with a selection flag and calls the supplied refresh callback whenever
 * that flag actually changes.
 */
using System;
using SolneTra.Domain.Models;

namespace SolneTra.Common.UI.Model
{
    public class SelectableSubmissionEntity
    {
        bool isSelected;
        readonly Action refreshView;

        public SelectableSubmissionEntity(SubmissionEntity model, Action refreshView)
        {
            this.refreshView = refreshView;
            Model = model;
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Assigning the same value does nothing, so repeated sets trigger no extra
                // refresh; a null callback is allowed.
                if (isSelected != value)
                {
                    isSelected = value;
                    refreshView?.Invoke();
                }
            }
        }
        public SubmissionEntity Model { get; private set; }
    }
}
