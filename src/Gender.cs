/*
 * The user's gender as the backend keeps it (genderId) and the profile's dropdown lists it.
 */
public enum Gender
{
    male,
    female,
    custom
}
