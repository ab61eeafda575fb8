// A stand-in for the host's parameter framework: parameters with their ranges, observers that carry a
// parameter's edits to their actions, and the grid panel (bento box) that shows parameter collections.
using DortaTor.Desktop.Kitana.Core;
using DortaTor.Desktop.Kitana.Parameter;
using DortaTor.Desktop.Kitana.Parameter.Range;
using DortaTor.Desktop.Toolbox.Enumerations.Numerics;

namespace DortaTor.Desktop.Kitana.Parameter
{
    public abstract class VirtualParameter(string id, string title)
    {
        public string Id => id;

        public string Title => title;
    }

    public class VirtualParameter<T>(string id, string title, T value, T defaultValue, string? unit, string? description,
        Widget widget, string? format = null, InputRange<T>? range = null) : VirtualParameter(id, title)
    {
        private T current = value;

        // Announces each change of the value.
        public event Action<object, T>? ValueChanged;

        // A value outside the range is refused, and the parameter keeps the one it has.
        public T Value
        {
            get => current;
            set
            {
                if (range != null && (Comparer<T>.Default.Compare(value, range.Min) < 0 || Comparer<T>.Default.Compare(value, range.Max) > 0))
                {
                    throw new ArgumentException($"{Title} takes {range.Min} to {range.Max}, not {value}.");
                }
                if (!EqualityComparer<T>.Default.Equals(current, value))
                {
                    current = value;
                    ValueChanged?.Invoke(this, value);
                }
            }
        }
    }

    public class ParameterCollection(string title) : List<VirtualParameter>
    {
        public string Title => title;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute(string title) : Attribute;
}

namespace DortaTor.Desktop.Kitana.Parameter.Range
{
    public record InputRange<T>(T Min, T Max, T Step);
}

namespace DortaTor.Desktop.Kitana.Parameter.Binding
{
    public interface IParameterObserverCollection : IDisposable
    {
        void CreateObserver(Func<ParameterObserverBuilder, ParameterObserver> build);

        Task EnableAsync(bool runNow);
    }

    public class ParameterObserverCollection : IParameterObserverCollection
    {
        private readonly List<ParameterObserver> observers = [];

        public void CreateObserver(Func<ParameterObserverBuilder, ParameterObserver> build) => observers.Add(build(new()));

        // From here on each change reaches its action; with runNow, each action also runs once on the current value.
        public async Task EnableAsync(bool runNow)
        {
            foreach (var observer in observers)
            {
                observer.Attach();
                if (runNow)
                {
                    await observer.RunAsync();
                }
            }
        }

        public void Dispose()
        {
            observers.ForEach(observer => observer.Detach());
            observers.Clear();
        }
    }

    public class ParameterObserverBuilder
    {
        public ParameterObserverBuilder<T> WithSource<T>(VirtualParameter<T> source) => new(source);
    }

    public class ParameterObserverBuilder<T>(VirtualParameter<T> source)
    {
        public ParameterObserver WithAction(Func<object, T, Task> action) => new ParameterObserver<T>(source, action);
    }

    public abstract class ParameterObserver
    {
        public abstract void Attach();

        public abstract void Detach();

        public abstract Task RunAsync();
    }

    public class ParameterObserver<T>(VirtualParameter<T> source, Func<object, T, Task> action) : ParameterObserver
    {
        public override void Attach() => source.ValueChanged += OnValueChanged;

        public override void Detach() => source.ValueChanged -= OnValueChanged;

        public override Task RunAsync() => action(source, source.Value);

        // Runs inline, so an exception from the action reaches the code that set the value.
        private void OnValueChanged(object sender, T value) => action(sender, value).GetAwaiter().GetResult();
    }
}

namespace DortaTor.Desktop.Kitana.Plugin.Common.Configuration
{
    public record BentoBoxGridItem(object Content, int Row, int Column, int RowSpan, int ColumnSpan);

    public class BentoBoxNode : Node
    {
        public List<BentoBoxGridItem> GridItems { get; } = [];

        public int RowCount { get; set; }

        public int ColumnCount { get; set; }

        public void AddGridItems(params BentoBoxGridItem[] items) => GridItems.AddRange(items);

        // Restores the values the host saved for this panel; the stand-in saves none.
        protected Task DoLoadAsync() => Task.CompletedTask;
    }
}
