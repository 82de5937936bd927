using Microsoft.Maui.Controls;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Resources.Styles;

namespace Lightning.MAUI.UI.Views.Details;

public sealed class LongInfoView : InfoView
{
    public LongInfoView() : base()
    {
        try
        {
            // Building the label rows as stacks, to not collide with base grid layout

            this.Remove(TitleLabel);
            // InfoView put InfoLabel and PendingImage in its own stack; that stack is emptied and
            // taken out so both can move to the stack built below.
            if (InfoLabel.Parent is Layout baseInfoStack)
            {
                baseInfoStack.Clear();
                this.Remove(baseInfoStack);
            }
            this.Add(TitleLabel, 1, 0);

            // Info label and pending image share one right-aligned stack so the image sits
            // directly after the text.
            HorizontalStackLayout _InfoWithImageStack = new()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    InfoLabel,
                    PendingImage
                }
            };

            this.AddWithSpan(_InfoWithImageStack, 0, 2, 1, 2);

            // The pending image shows only while IsPending is true; binding to this view keeps it
            // tracking the row's own property, not the binding context.
            PendingImage.SetBinding(IsVisibleProperty, new Binding(IsPendingProperty.PropertyName, source: this));
        }
        catch (Exception exception)
        {
            Logger.LogException(nameof(BaseClaimDetailView), "Exception", exception, ".ctor");
        }
    }
}
