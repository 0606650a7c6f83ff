/*
 * Declares a sealed resource type that adds nothing to PluginResource.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;




namespace melvimex
{
    public sealed class DirectShowDecoderResource:PluginResource
    {
    }
}
