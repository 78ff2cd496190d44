/*
 * Stand-in for the game itself, which is not rebuilt here: a smolkr pen with its owned pets and
 * slaughter task, the task panel built as its prefab would be, its increase/decrease control, and
 * the task data that a save writes. Each method that the mod patches does the game's vanilla work
 * and is never inlined, so the patches run.
 */
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using SandSailorStudio.Storage;
using SandSailorStudio.UI;
using SSSGame.AI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SandSailorStudio.Storage
{
    public class DataElement : Il2CppObjectBase
    {
    }

    public class DataElementInt(int value) : DataElement
    {
        public int value = value;
    }

    public class DataObject
    {
        private readonly Dictionary<string, DataElement> _elements = new();

        public void AddElement(string key, DataElement element) => _elements[key] = element;

        /// <summary>The element saved under <paramref name="key"/>, or null.</summary>
        public DataElement GetElement(string key) => _elements.GetValueOrDefault(key);
    }
}

namespace SSSGame.AI
{
    public class Pet : MonoBehaviour
    {
        public bool _mature;
    }

    public class OwnedPet
    {
        public Pet pet;
    }
}

namespace SSSGame
{
    public class DomesticSmolkr : MonoBehaviour
    {
        public bool isFemale;
    }

    public class ItemInfoQuantity
    {
        public int quantity;
    }

    public class WorkstationTaskData : Il2CppObjectBase
    {
        public ItemInfoQuantity itemInfoQuantity = new();
    }

    public class AnimalSlaughterTaskData : WorkstationTaskData
    {
        public AnimalPen SmolkrPen;
    }

    public class Kennel : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDestroy()
        {
        }
    }

    public class AnimalPen : Kennel
    {
        public List<OwnedPet> _ownedPets = new();
        public AnimalSlaughterTaskData _slaughterTaskData;
        public int minimumPetPopulation;

        public AnimalPen() => _slaughterTaskData = new AnimalSlaughterTaskData { SmolkrPen = this };

        /// <summary>Brings a smolkr into the pen, as a birth or a purchase does.</summary>
        public DomesticSmolkr AddSmolkr(bool isFemale, bool mature)
        {
            var animal = new GameObject("Smolkr");
            var pet = animal.AddComponent<Pet>();
            pet._mature = mature;
            _ownedPets.Add(new OwnedPet { pet = pet });
            var smolkr = animal.AddComponent<DomesticSmolkr>();
            smolkr.isFemale = isFemale;
            return smolkr;
        }

        /// <summary>Vanilla: while over the limit, the first mature smolkr of the more numerous sex (males on a tie).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DomesticSmolkr GetSmolkrToSlaughter()
        {
            if (_ownedPets.Count <= _slaughterTaskData.itemInfoQuantity.quantity)
            {
                return null;
            }
            var smolkr = _ownedPets.Select(owned => owned.pet.GetComponent<DomesticSmolkr>()).Where(s => s != null).ToList();
            var females = smolkr.Count(s => s.isFemale);
            var cullFemales = females > smolkr.Count - females;
            return smolkr.FirstOrDefault(s => s.isFemale == cullFemales && s.GetComponent<Pet>()._mature);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPetDied(Pet pet) => _ownedPets.RemoveAll(owned => owned.pet == pet);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataObject SerializeTaskData()
        {
            var data = new DataObject();
            data.AddElement("quantity", new DataElementInt(_slaughterTaskData.itemInfoQuantity.quantity));
            return data;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeserializeTaskData(DataObject data)
        {
            if (data.GetElement("quantity") is DataElementInt quantity)
            {
                _slaughterTaskData.itemInfoQuantity.quantity = quantity.value;
            }
        }
    }
}

namespace SandSailorStudio.UI
{
    public class IncreaseDecreasePanel : MonoBehaviour
    {
        public int Value;
        public int MinValue;
        public int MaxValue;
        public TMP_Text ValueText;
        public TMP_InputField InputField;
        public GameObject group;
        public UnityEvent<int> OnValueChanged = new();
        public UnityEvent OnIncrease = new();
        public UnityEvent OnDecrease = new();

        /// <summary>Clamps to the range, stores and shows the value; raises OnValueChanged unless silent.</summary>
        public void SetValue(int value, bool silent)
        {
            Value = Math.Max(MinValue, Math.Min(value, MaxValue));
            RefreshText();
            if (!silent)
            {
                OnValueChanged.Invoke(Value);
            }
        }

        /// <summary>The + button.</summary>
        public void Increase() => Step(1, OnIncrease);

        /// <summary>The − button.</summary>
        public void Decrease() => Step(-1, OnDecrease);

        private void Step(int step, UnityEvent pressed)
        {
            SetValue(Value + step, true);
            pressed.Invoke();
            OnValueChanged.Invoke(Value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshText()
        {
            ValueText.text = Value.ToString();
            InputField.SetTextWithoutNotify(Value.ToString());
        }
    }
}

namespace SSSGame.UI
{
    /// <summary>Localizes a label's text; the mod finds it by its class name.</summary>
    public class TextLocalizer : MonoBehaviour
    {
    }

    public class TaskDataPanel : MonoBehaviour
    {
        public GameObject _quantityDiv;
        public TMP_Text _quantityDivTitle;
        public IncreaseDecreasePanel _quantityControlPanel;
        public GameObject _materialsDiv;
        private WorkstationTaskData _taskData;

        /// <summary>
        /// Builds the panel as its prefab lays it out: a parent with no layout group holding the
        /// limit div, which holds the localized title, the limit control and the materials div.
        /// </summary>
        public static TaskDataPanel Create()
        {
            var panel = new GameObject("TaskDataPanel").AddComponent<TaskDataPanel>();
            panel._quantityDiv = Child("QuantityDiv", panel.transform);
            var divRect = (RectTransform)panel._quantityDiv.transform;
            divRect.anchoredPosition = new Vector2(0, -100);
            divRect.rect = new Rect(300, 40);

            var title = Child("Title", divRect);
            panel._quantityDivTitle = title.AddComponent<TMP_Text>();
            panel._quantityDivTitle.text = "Slaughter limit";
            title.AddComponent<TextLocalizer>();

            var control = Child("QuantityControl", divRect).AddComponent<IncreaseDecreasePanel>();
            control.ValueText = Child("Value", control.transform).AddComponent<TMP_Text>();
            control.InputField = Child("Input", control.transform).AddComponent<TMP_InputField>();
            control.MaxValue = 99;
            control.OnValueChanged.AddPersistentListener(new UnityAction<int>(panel.OnQuantityChanged));
            panel._quantityControlPanel = control;

            panel._materialsDiv = Child("MaterialsDiv", divRect);
            return panel;
        }

        private static GameObject Child(string name, Transform parent)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return child;
        }

        /// <summary>Keeps the task and shows its limit in the limit control, silently.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTaskData(WorkstationTaskData taskData)
        {
            _taskData = taskData;
            _quantityControlPanel.SetValue(taskData.itemInfoQuantity.quantity, true);
        }

        /// <summary>The limit control's listener: writes the limit into the task.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnQuantityChanged(int quantity) => _taskData.itemInfoQuantity.quantity = quantity;
    }
}
