/*
 * Single-member enum, OnVisualStateChange, usable as a generic message key for IMediator.
 */
namespace OblaDor
{
    public enum BaseMediatorMessages
    {
        OnVisualStateChange
    }
}
