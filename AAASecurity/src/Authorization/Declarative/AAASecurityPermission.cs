using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace AAASecurity.Authorization.Declarative
{
	#region AAASecurityPermission

	/// <summary>
	///  ласс, представл€ющий разрешени€, необходимые дл€ запуска кода системы защиты.
	/// </summary>
	[Serializable]
	public sealed class AAASecurityPermission : IPermission, IUnrestrictedPermission
	{
		/// <summary>
		///  оллекци€ объектов, дл€ которых определены разрешени€ на запуск кода системы защиты
		/// </summary>
		private Dictionary<SecurityObject, SecurityObject> _objects = new Dictionary<SecurityObject, SecurityObject>();

		/// <summary>
		/// онструктор по умолчанию
		/// </summary>
		public AAASecurityPermission() { }

		/// <summary>
		/// Конструктор
		/// </summary>
		public AAASecurityPermission(SecurityObject o)
		{
			// Dictionary.Add throws ArgumentException if the same security object is passed twice,
			// so duplicates are rejected rather than merged.
			this._objects.Add(o, o);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public AAASecurityPermission(SecurityObject[] objects)
		{
			// A repeated object in the array throws on Add, and a null array throws when
			// enumerated.
			foreach (SecurityObject o in objects)
				this._objects.Add(o, o);
		}

		/// <summary>
		/// —оздание копии текущего объекта
		/// </summary>
		public IPermission Copy()
		{
			// MemberwiseClone shares the same _objects dictionary with the copy, so objects added
			// or cleared later through either instance are seen by both.
			return (IPermission)this.MemberwiseClone();
		}

		/// <summary>
		/// ѕроверка разрешений
		/// </summary>
		public void Demand()
		{
			// The root flag bypasses every check, including the authentication check below.
			if (AuthorizationManager.IsRoot)
				return;

			//получаем текущего пользовател€
			IPrincipal cp = System.Threading.Thread.CurrentPrincipal;

			//если режим доступности кода системы не определен
			//выбрасываем исключение
			if (!(cp is AAASecurityPrincipal && cp.Identity.IsAuthenticated))
				throw new SecurityException("Не пройдена процедура аутентификации");

			// Records whether the object list was filled from the call stack, so it can be emptied
			// again after the check.
			bool refreshed = false;
			//если список защищенных объектов не определен, пытаемс€ определить
			//список защищенных объектов путем просмотра вызыващей процедуры
			if (this._objects.Count == 0)
			{
				// An attribute-created permission starts empty, so the protected objects are taken
				// from the nearest calling method that carries AAASecurityPermissionAttribute.
				this.RefreshSecurityObjects();
				refreshed = true;
			}

			// The finally block empties the list even when Demand throws, so the next demand reads
			// the stack again instead of reusing the objects found for this caller.
			try
			{
				//производим проверку разрешений
				foreach (SecurityObject o in this._objects.Values)
					AuthorizationManager.Instance.Demand(o);
			}
			finally
			{
				//если были получены защищенные объекты, очищеем
				//разрешени€ на вызов текущей процедуры
				if (refreshed)
					this._objects.Clear();
			}
		}

		/// <summary>
		/// ѕридает минимальные привилегии значению this и значени€м указанного значени€ System.Security.Permissions.SecurityPermission
		/// </summary>
		/// <param name="target">
		/// ”каз€ет System.Security.Permissions.SecurityPermission, к которому может обратитьс€ this.
		/// </param>
		/// <returns>
		/// Security.Permissions.AAASecurityPermission, со значени€ми, общими как дл€ this, так и для target;
		/// или значение nullReferense Visual Basic/null C#, если пересечениие включает все пустые привиле-
		/// гии.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// Ќекорректное значение target (null)
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Ќекорректное значение target
		/// </exception>
		public IPermission Intersect(IPermission target)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			// Intersection is defined only between two AAASecurityPermission instances; any other
			// permission type is rejected.
			AAASecurityPermission ccaPermission = target as AAASecurityPermission;

			if (ccaPermission == null)
				throw new ArgumentException("target не является объектом типа AAASecurityPermission");

			// Keeps only objects present in both sets; an empty result still yields a permission
			// object, never null.
			List<SecurityObject> objects = new List<SecurityObject>();
			foreach (SecurityObject o in this._objects.Values)
				if (ccaPermission._objects.ContainsKey(o))
					objects.Add(o);

			return new AAASecurityPermission(objects.ToArray());
		}

		/// <summary>
		/// ”казывает, €вл€етс€ ли текущий объект System.Security.Permissions.SecurityPermission подмножеством указанного объекта System.Security.IPersmission.
		/// </summary>
		/// <param name="target">
		/// Ёкземпл€р System.Security.IPersmission, который должен содержать объект текущего экземпл€ра System.Security.IPersmission.
		/// </param>
		/// <returns>
		/// true, если текущий объект System.Security.Permissions.AAASecurityPermission €вл€етс€ подмножеством target; в противном случае false.
		/// </returns>
		public bool IsSubsetOf(IPermission target)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			AAASecurityPermission ccaPermission = target as AAASecurityPermission;

			if (ccaPermission == null)
				throw new ArgumentException("target не является объектом типа AAASecurityPermission");

			// An empty permission is a subset of any target, because the loop finds nothing
			// missing.
			foreach (SecurityObject o in this._objects.Values)
				if (!ccaPermission._objects.ContainsKey(o))
					return false;

			return true;
		}

		/// <summary>
		/// возвращает объединение текущего объекта System.Security.Permissions.AAASecurityPermissionlAttribute и указанного объекта System.Security.IPermission.
		/// </summary>
		/// <param name="target">
		/// Ёкземпл€р System.Security.IPermission, который должен быть объединен с копией текущего экземпл€ра System.Security.Permissions.AAASecurityPermission.
		/// </param>
		/// <returns>
		/// Ќовый объект объединени€ System.Security.IPermission, который €вл€етс€ объединением текущего объекта System.Security.Permissions.AAASecurityPermission и указанного объекта target.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// Ќекорректное значение target (null)
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Ќекорректное значение target
		/// </exception>
		public IPermission Union(IPermission target)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			AAASecurityPermission ccaPermission = target as AAASecurityPermission;

			if (ccaPermission == null)
				throw new ArgumentException("target не является объектом типа AAASecurityPermission");

			// The union starts with this instance's objects and adds only the target's objects not
			// already present, so the constructor never meets a duplicate key.
			List<SecurityObject> objects = new List<SecurityObject>(_objects.Count);
			objects.AddRange(_objects.Values);
			foreach (SecurityObject o in ccaPermission._objects.Values)
				if (!_objects.ContainsKey(o))
					objects.Add(o);

			return new AAASecurityPermission(objects.ToArray());
		}

		/// <summary>
		/// ѕреобразует значение string в XML-объект определенному методом System.Security.Permissions.AAASecurityPermission.FromXml(System.Security.SecurityElement)
		/// </summary>
		/// <param name="e">
		/// —пособ инициализации System.Security.Permissions.AAASecurityPermission со значени€ми из e
		/// </param>
		public void FromXml(SecurityElement e)
		{
			SecurityObject so;
			// Every child element is read as one security object with Name and Key attributes; a
			// repeated object throws on Add.
			if (e.Children != null && e.Children.Count > 0)
				foreach (SecurityElement el in e.Children)
				{
					so = new SecurityObject();
					so.Name = el.Attribute("Name");
					so.Key = el.Attribute("Key");
					this._objects.Add(so, so);
				}
		}

		/// <returns>
		/// XML-объект, содержащий приведение-представление дл€ алгоритма AAASecurityPermission и его состо€ние
		/// </returns>
		public SecurityElement ToXml()
		{
			SecurityElement xml = new SecurityElement("IPermission");

			// The class attribute holds the type name and the assembly's full name, with double
			// quotes swapped for single ones so the value stays a valid XML attribute.
			xml.AddAttribute("class", this.GetType().FullName
				+ ", " + this.GetType().Module.Assembly.FullName.Replace('"', '\''));

			xml.AddAttribute("version", "1");

			//перебираем все защищенные объекты и добавляем их имена и ключи в XML-документ
			SecurityElement el;
			foreach (SecurityObject o in this._objects.Values)
			{
				el = new SecurityElement("SecurityObject");
				el.AddAttribute("Name", o.Name);
				el.AddAttribute("Key", o.Key);
				xml.AddChild(el);
			}

			return xml;
		}

		/// <summary>
		/// ”казывает, имеет ли текущее разрешение неограниченный доступ к ресурсу,
		/// защищенному этим типом разрешени€.
		/// </summary>
		/// <returns>
		/// true, если текущее разрешение неограниченное; в противном случае — false.
		/// </returns>
		public bool IsUnrestricted()
		{
			// Never unrestricted, so every demand goes through the per-object check.
			return false;
		}

		/// <summary>
		/// »спользу€ трассировку стека, получает перечень защищенных объектов
		/// для контрол€ разрешений
		/// </summary>
		private void RefreshSecurityObjects()
		{
        	string key             = "";
			string name            = "";
        	// Frames are walked from the innermost outward, so the first method with the attribute
        	// wins.
        	StackTrace st          = new StackTrace(false);
        	MethodBase m           = null;
			this._objects.Clear();

			//перебираем все кадры стека
			foreach (StackFrame frame in st.GetFrames())
			{
				//получаем текущий метод
				m = frame.GetMethod();

				//получаем все атрибуты аутентификации
				object[] aAttrs = m.GetCustomAttributes(typeof(AAASecurityPermissionAttribute), true);

				// Only the first method carrying the attribute is used; outer callers are ignored,
				// and the method returns right after it.
				if (aAttrs.Length > 0)
				{
					//ищем атрибуты защиты объектов
					SecurityObject so = SecurityObject.GetInstance(m);

					// The method's own security object supplies the default key and name for
					// attributes that leave them empty.
					if (so != null)
					{
						name = so.Name;
						key = so.Key;
					}

					//добавл€ем защищаемые объекты
					foreach (object o in aAttrs)
					{
						AAASecurityPermissionAttribute a = (AAASecurityPermissionAttribute)o;
						// An empty attribute Key or Name falls back to the method's security
						// object; if that method has none, the values stay empty strings.
						SecurityObject so2 = new SecurityObject((a.Key.Length > 0) ? a.Key : key, (a.Name.Length > 0) ? a.Name : name);
						// Two attributes that resolve to the same key and name throw on Add.
						this._objects.Add(so2, so2);
					}

					return;
				}
			}
		}
	}

	#endregion

	#region AAASecurityPermissionAttribute

	/// <summary>
	/// јтрибут типа System.Security.IPermission, позвол€ющий управл€ть действи€ми системы защиты;
	/// объект AAASecurityPermissionAttribute может применяться к методу или свойству.
	/// </summary>
	[AttributeUsage(
		AttributeTargets.Method | AttributeTargets.Property,
		AllowMultiple = true,
		Inherited = false), Serializable]
	public sealed class AAASecurityPermissionAttribute : CodeAccessSecurityAttribute, IProtected
	{
		#region ѕолей

		/// <summary>
		/// ѕароль объекта
		/// </summary>
		public string Key { get; set; }
		/// <summary>
		/// Ќаименование объекта
		/// </summary>
		public string Name { get; set; }
		#endregion

		/// <summary>
		/// —оздает и возвращает новый объект System.Security.Permissions.AAASecurityPermission
		/// </summary>
		/// <returns>
		/// —озданный объект System.Security.Permissions.AAASecurityPermission.
		/// </returns>
		public override IPermission CreatePermission()
		{
			// The permission is created with no objects, so Demand has to find them from the call
			// stack at the time of the check.
			return new AAASecurityPermission();
		}

		/// <summary>
		/// –авноправна€ инициализаци€
		/// </summary>
		public AAASecurityPermissionAttribute(SecurityAction action) : base(action)
		{
			// Name and Key start empty, not null, because the stack walk reads their Length.
			this.Unrestricted = false;
			//инициализируем имена и пароли объектов
			this.Name = this.Key = string.Empty;
		}

		#region IProtected Members

		string IProtected.Name
		{
			get
			{ return Name; }
		}

		#endregion
	}

	#endregion
}
