namespace Pelvivio.Map
{
}
