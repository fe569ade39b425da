
// <summary>
// Represents a Person without the GameObject and Event in the blackboard of a person,
// with the person
// </summary>
public struct PersoneEventWithoutGameObject
{
  /// <summary>
  /// Same pairing as PersonEvent but with the actor record that holds no GameObject reference.
  /// </summary>
  public ActorToSaveStructWithoutGameObject actor;
  public EventToSave _event;

  public PersoneEventWithoutGameObject(ActorToSaveStructWithoutGameObject ATSSWG, EventToSave E)
  {
    actor = ATSSWG;
    _event = E;
  }
}
