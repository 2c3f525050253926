// In-house framework: views. A view is prepared with its data, then shown or hidden (by default its
// GameObject is activated or deactivated); a form view also hands back a result or a cancel.
using System;
using UnityEngine;

namespace quarefen.VSS
{
    public class View : MonoBehaviour
    {
        public virtual void Prepare()
        {
        }

        public virtual void Show()
        {
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }
    }

    public class View<T> : View
    {
        protected T viewData;

        public virtual void Prepare(T data)
        {
            viewData = data;
        }
    }

    /// <summary>A form view prepared with a TData that hands back a TResult.</summary>
    public class FormView<TData, TResult> : View<TData>
    {
        private Action<TResult> onSubmit;
        private Action onCancel;

        public override void Show()
        {
            Show(null, null);
        }

        public void Show(Action<TResult> onSubmit)
        {
            Show(onSubmit, null);
        }

        public virtual void Show(Action<TResult> onSubmit, Action onCancel)
        {
            this.onSubmit = onSubmit;
            this.onCancel = onCancel;
            base.Show();
        }

        public void Submit(TResult result)
        {
            Action<TResult> callback = onSubmit;
            onSubmit = null;
            onCancel = null;
            // Hidden first: the callback may show this view again.
            Hide();
            callback?.Invoke(result);
        }

        public void Cancel()
        {
            Action callback = onCancel;
            onSubmit = null;
            onCancel = null;
            Hide();
            callback?.Invoke();
        }
    }

    /// <summary>A form view with no data of its own that asks for a T.</summary>
    public class FormView<T> : FormView<object, T>
    {
    }
}
