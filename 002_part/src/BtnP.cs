using IxtaDor;

/// <summary>
/// TU-Paint palette button.
/// </summary>
class BtnP
{
}
