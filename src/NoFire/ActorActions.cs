namespace NoFire
{
    /// <summary>
    /// The action slots of an actor, in the order of its Actions and of the fire keys
    /// (the same order as CoreType).
    /// </summary>
    public enum ActorActions
    {
        Artillery,
        Hull,
        Tech,
        Ultimate
    }
}
