// Namespaces that files import and take nothing from.
namespace Services.Components.MotionDetection.Common.Private
{
}
