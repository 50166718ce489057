// The project's namespace Assets.Source.Common: ChoiceGroupFactory imports it; no type of it is used.
namespace Assets.Source.Common { }
