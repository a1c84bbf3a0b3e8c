/// <summary>
/// Abstract store item base that adds nothing to StoreFrontItem.
/// </summary>
public abstract class SVStoreFrontItem : StoreFrontItem {
}
