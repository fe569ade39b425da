
// <summary>
// Represents an event in the blackboard of a person,
// with the person
// </summary>
public struct PersonEvent
{
  /// <summary>
  /// Pairs the saved actor with its event; PreacherNPC matches entries on _event.no.
  /// </summary>
  public ActorToSaveStruct actor;
  public EventToSave _event;

  public PersonEvent(ActorToSaveStruct ATSS, EventToSave E)
  {
    actor = ATSS;
    _event = E;
  }
}
